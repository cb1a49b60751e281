using Microsoft.Extensions.Logging;

using GallaTor.Mapping;

namespace GallaTor.Data.Repositories;

/// <summary>
/// Provides access to core repository-level services such as database connectivity, mapping, caching, logging, and dependency injection.
/// </summary>
/// <remarks>This interface defines a stable service aggregate for repository operations, intended to reduce
/// constructor and parameter sprawl and to expose only the minimal infrastructure surface required by repository
/// implementations.</remarks>
public interface IRepositoryServicesAggregate
{
    /// <summary>
    /// Gets the service provider used to resolve application dependencies.
    /// </summary>
    IServiceProvider ServiceProvider { get; }


    /// <summary>
    /// Gets the database store instance used for persistence operations.
    /// </summary>
    IDbStore DBStore { get; }


    /// <summary>
    /// Gets the mapper used for object-to-object transformations.
    /// </summary>
    IMapper Mapper { get; }


    /// <summary>
    /// Gets the cache used for storing table mapping information.
    /// </summary>
    ITableMappingCache TableMappingCache { get; }


    /// <summary>
    /// Creates an <see cref="ILogger"/> instance for the specified category name.
    /// </summary>
    ILogger CreateLogger(string categoryName);
}
