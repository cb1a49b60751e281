/*
 * Bundles the service provider, database store, mapper, table-mapping cache and logger factory
 * behind one interface, so repositories need a single constructor argument. The values are stored
 * as given and exposed through read-only properties.
 */
using GallaTor.Mapping;
using Microsoft.Extensions.Logging;
using System;

namespace GallaTor.Data.Repositories;

/// <summary>
/// Uses to bundle dependency for <see cref="Repositories"/> 
/// </summary>
public class RepositoryServicesAggregate : IRepositoryServicesAggregate
{
    private readonly IServiceProvider _services;
    private readonly IDbStore _dbStore;
    private readonly IMapper _mapper;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ITableMappingCache _tableMappingCache;

    /// <inheritdoc/>
    public RepositoryServicesAggregate(IServiceProvider services, IDbStore dbStore, IMapper mapper, ILoggerFactory loggerFactory, ITableMappingCache tableMappingCache)
    {
        _services = services;
        _dbStore = dbStore;
        _mapper = mapper;
        _loggerFactory = loggerFactory;
        _tableMappingCache = tableMappingCache;
    }

    /// <inheritdoc/>
    public IServiceProvider ServiceProvider { get => _services; }
    /// <inheritdoc/>
    public IDbStore DBStore { get => _dbStore; }
    /// <inheritdoc/>
    public IMapper Mapper { get => _mapper; }
    /// <inheritdoc/>
    public ITableMappingCache TableMappingCache { get => _tableMappingCache; }

    /// <inheritdoc/>
    public ILogger CreateLogger(string categoryName)
    {
        // Null or empty category names throw an ArgumentException instead of reaching the logger
        // factory.
        if(!string.IsNullOrEmpty(categoryName))
            return _loggerFactory.CreateLogger(categoryName);

        throw new ArgumentException("« categoryName » ne peut pas être vide ou avoir la valeur Null.", nameof(categoryName));
    }
}
