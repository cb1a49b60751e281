using GallaTor.Domain.Entities;

namespace GallaTor.Data.Repositories;

/// <summary>
/// Represents a cache for storing and retrieving table mappings between entity types and their corresponding key types.
/// </summary>
/// <remarks>Use this interface to manage associations between entity relationships within your data access
/// layer. Implementations are responsible for thread safety and caching strategy.</remarks>
public interface ITableMappingCache
{
    /// <summary>
    /// Gets the number of table mappings in the cache.
    /// </summary>
    int MappingsCount { get; }


    /// <summary>
    /// Retrieves the table mapping for the specified entity type and entity key type.
    /// </summary>
    TableMapping<TEntity, TEntityKey> RetreiveTableMapping<TEntity, TEntityKey>()
                                       where TEntity    : IEntity
                                       where TEntityKey : IEntityKey;


    /// <summary>
    /// Stores a given TableMapping to the cache. 
    /// </summary>
    void StoreTableMapping<TEntity, TEntityKey>(TableMapping<TEntity, TEntityKey> tableMapping)
                            where TEntity    : IEntity
                            where TEntityKey : IEntityKey;

    
    /// <summary>
    /// Attempts to retrieve the table mapping for the specified entity type and entity key type.
    /// </summary>
    /// <remarks>Use this method to safely check for the existence of a mapping without throwing exceptions
    /// if the mapping is not present.</remarks>
    /// <typeparam name="TEntity">The type of the entity for which to retrieve the table mapping. Must implement IEntity.</typeparam>
    /// <typeparam name="TEntityKey">The type of the entity key associated with the entity mapping. Must implement IEntityKey.</typeparam>
    bool TryRetreiveTableMapping<TEntity, TEntityKey>()
                            where TEntity    : IEntity
                            where TEntityKey : IEntityKey;
}
