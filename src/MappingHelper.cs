/*
 * Builds a lookup key by joining the full names of an entity type and its key type with '+'.
 */
using GallaTor.Domain.Entities;

namespace GallaTor.Data.Repositories;

internal static class MappingHelper
{	
    public static string BuildKey<TEntity,TEntityKey>()
        where TEntity : IEntity
        where TEntityKey : IEntityKey
    {
        var entityType = typeof(TEntity);
        var entityKeyType = typeof(TEntityKey);
        return entityType.FullName + '+' + entityKeyType.FullName;
    }
}
