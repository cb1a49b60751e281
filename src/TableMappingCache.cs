using GallaTor.Domain.Entities;
using GallaTor.Extensions;

namespace GallaTor.Data.Repositories;

/// <summary>
/// Provides caching functionality for table mappings, allowing for efficient storage and retrieval of mapping information
/// based on entity and key types.
/// </summary>
/// <remarks>TableMappingCache stores and manages TableMapping objects, enabling fast lookups for entity-to-table mappings.
/// This class is not thread-safe; concurrent access should be synchronized externally if used in multi-threaded scenarios.</remarks>
public sealed class TableMappingCache : ITableMappingCache
{
    #region Private Variables

    /// <summary>
    /// Values are stored as object so one dictionary can hold mappings of every generic pair; the
    /// string key from MappingHelper.BuildKey decides which pair a value belongs to.
    /// </summary>
    private readonly Dictionary<string, object> _cache;

    #endregion 

    public TableMappingCache()
    {
        _cache = [];
    }


    #region ITableMappingCache

    public int MappingsCount => _cache.Count;


    public void StoreTableMapping<TEntity, TEntityKey>(TableMapping<TEntity, TEntityKey> tableMapping)
        where TEntity : IEntity
        where TEntityKey : IEntityKey
    {
        string key = MappingHelper.BuildKey<TEntity, TEntityKey>();

        // The indexer overwrites, so storing the same entity and key types twice keeps only the
        // last mapping instead of throwing.
        _cache[key] = tableMapping;
    }


    public bool TryRetreiveTableMapping<TEntity, TEntityKey>()
        where TEntity : IEntity
        where TEntityKey : IEntityKey
    {
        string key = MappingHelper.BuildKey<TEntity, TEntityKey>();
        // Only checks presence; despite the name, no mapping is returned.
        return _cache.ContainsKey(key);
    }


    public TableMapping<TEntity, TEntityKey> RetreiveTableMapping<TEntity, TEntityKey>()
        where TEntity : IEntity
        where TEntityKey : IEntityKey
    {
        string key = MappingHelper.BuildKey<TEntity, TEntityKey>();

        // A missing mapping throws rather than returning null, and the message names the entity
        // and key types that were looked up.
        if (!_cache.TryGetValue(key, out object? value))
        {
            throw new InvalidOperationException(CB_Data_Repositories.TableMappingCache_MissingMapping.ToFormatInvariant(typeof(TEntity), typeof(TEntityKey)));
        }

        // The cast succeeds as long as values are only added through StoreTableMapping with the
        // same type arguments that built the key.
        return (TableMapping<TEntity, TEntityKey>)value;
    }

    #endregion
}
