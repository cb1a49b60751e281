namespace GallaTor.Domain.Entities;

/// <summary>
/// An entity, mapped to a database table by <c>TableMapping</c>.
/// </summary>
public interface IEntity
{
}

/// <summary>
/// The primary key of an entity: its properties are the key columns.
/// </summary>
public interface IEntityKey
{
}
