/*
 * Defines the entities, data models, repository interfaces and repositories that the tests
 * resolve, each repository bound to a database identifier from Databases and a table name such as
 * dbo.Product. Every type comes as an entity class deriving from its key class, paired with a
 * model record deriving from its key record, and each repository is typed with both pairs. The
 * test services map between the pairs with Mapster, by property name. Product, Stock, Note and Tag
 * each use a different CRUD base: keys made by the database or given by the caller, with or
 * without a user attributed to the writes.
 */
using GallaTor.Data;
using GallaTor.Data.Constructs;
using GallaTor.Data.Repositories;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Domain.DataModels;
using GallaTor.Domain.Entities;
using GallaTor.Domain.Repositories;

namespace Repositories.Tests;

/// <summary>
/// The names of these identifiers are the keys looked up under ConnectionStrings in the test
/// configuration; Sales and Archive have one there and Missing has none.
/// </summary>
public static class Databases
{
    public static readonly DBId Sales = new("Sales");
    public static readonly DBId Archive = new("Archive");
    public static readonly DBId Missing = new("Missing");
}

// Products: the database makes the key.
public class ProductKey : IEntityKey { public int Id { get; set; } }
public class Product : ProductKey, IEntity { public string? Name { get; set; } public int Price { get; set; } }
public record ProductModelKey : IDataModelKey { public int Id { get; set; } }
/// <summary>
/// A record, so Assert.Equal compares models by value; record equality also checks the runtime
/// type, so a ProductModel never equals a ProductModelKey with the same Id.
/// </summary>
public record ProductModel : ProductModelKey, ITypedDataModel<ProductModelKey, ProductModel> { public string? Name { get; set; } public int Price { get; set; } }

/// <summary>
/// Batch writes are declared on top of the CRUD interface and exposed by ProductRepository through
/// the protected Internal methods of its base.
/// </summary>
public interface IProductRepository : IDataCrudOperations<ProductModel, ProductModelKey>, IDapperDbTransaction
{
    Task<bool> InsertManyAsync(IEnumerable<ProductModel> products);
    Task<bool> UpdateManyAsync(IEnumerable<ProductModel> products);
    Task<bool> DeleteManyAsync(IEnumerable<ProductModelKey> ids);
}

/// <summary>
/// Bound to Sales and dbo.Product, which the translating command rewrites to the quoted SQLite
/// table name "dbo.Product".
/// </summary>
public sealed class ProductRepository(IRepositoryServicesAggregate services)
    : BaseCrudRepository<ProductModel, ProductModelKey, Product, ProductKey>(services, Databases.Sales, "dbo.Product"), IProductRepository
{
    public Task<bool> InsertManyAsync(IEnumerable<ProductModel> products) => InternalInsertManyAsync(products);
    public Task<bool> UpdateManyAsync(IEnumerable<ProductModel> products) => InternalUpdateManyAsync(products);
    public Task<bool> DeleteManyAsync(IEnumerable<ProductModelKey> ids) => InternalDeleteManyAsync(ids);
}

public interface IProductCatalog : IDataSelect<ProductModel, ProductModelKey>;
/// <summary>
/// Reads the same Sales table as ProductRepository but only through IDataSelect, so a test can
/// check from a second repository what ProductRepository's writes leave visible.
/// </summary>
public sealed class ProductCatalog(IRepositoryServicesAggregate services)
    : BaseSelectOnlyRepository<ProductModel, ProductModelKey, Product, ProductKey>(services, Databases.Sales, "dbo.Product"), IProductCatalog;

public interface IArchivedProductRepository : IDataCrudOperations<ProductModel, ProductModelKey>, IDapperDbTransaction
{
    Task<IEnumerable<dynamic>> GetOriginsAsync();
}
/// <summary>
/// Same entity and table name as ProductRepository but in Archive, so a test tells the two
/// databases apart by their rows.
/// </summary>
public sealed class ArchivedProductRepository(IRepositoryServicesAggregate services)
    : BaseCrudRepository<ProductModel, ProductModelKey, Product, ProductKey>(services, Databases.Archive, "dbo.Product"), IArchivedProductRepository
{
    /// <summary>
    /// The literal 'dbo.Product' follows SELECT, not FROM, INTO, UPDATE or TABLE, so the
    /// translating command leaves it as text and the test expects it back unchanged as Origin.
    /// </summary>
    public Task<IEnumerable<dynamic>> GetOriginsAsync() => DB.QueryAsync(RewriteSqlTableName($"SELECT 'dbo.Product' AS Origin, Name FROM {SqlTableName};"));
}

public interface IMissingDatabaseCatalog : IDataSelect<ProductModel, ProductModelKey>;
/// <summary>
/// Databases.Missing has no connection string in the test configuration, so resolving this catalog
/// is expected to throw.
/// </summary>
public sealed class MissingDatabaseCatalog(IRepositoryServicesAggregate services)
    : BaseSelectOnlyRepository<ProductModel, ProductModelKey, Product, ProductKey>(services, Databases.Missing, "dbo.Product"), IMissingDatabaseCatalog;

public interface IAbstractCatalog : IDataSelect<ProductModel, ProductModelKey>;
/// <summary>
/// Abstract, so it cannot be built; the registration test expects no service for it.
/// </summary>
public abstract class AbstractCatalog(IRepositoryServicesAggregate services)
    : BaseSelectOnlyRepository<ProductModel, ProductModelKey, Product, ProductKey>(services, Databases.Sales, "dbo.Product"), IAbstractCatalog;

public interface IFirstCandidate;
public interface ISecondCandidate;
/// <summary>
/// Its two interfaces have no base interface at all; the registration test expects this class not
/// to be registered.
/// </summary>
public sealed class TwoCandidatesCatalog(IRepositoryServicesAggregate services)
    : BaseSelectOnlyRepository<ProductModel, ProductModelKey, Product, ProductKey>(services, Databases.Sales, "dbo.Product"), IFirstCandidate, ISecondCandidate;

// Stocks: a composite key that the caller gives.
public class StockKey : IEntityKey { public string? Warehouse { get; set; } public int ProductId { get; set; } }
public class Stock : StockKey, IEntity { public int Quantity { get; set; } }
public record StockModelKey : IDataModelKey { public string? Warehouse { get; set; } public int ProductId { get; set; } }
/// <summary>
/// Warehouse and ProductId match the composite PRIMARY KEY of dbo.Stock, and the caller sets both
/// before inserting.
/// </summary>
public record StockModel : StockModelKey, ITypedDataModel<StockModelKey, StockModel> { public int Quantity { get; set; } }

public interface IStockRepository : IDataCrudOperationsWithPk<StockModel, StockModelKey>;
public sealed class StockRepository(IRepositoryServicesAggregate services)
    : BaseCrudWithPkRepository<StockModel, StockModelKey, Stock, StockKey>(services, Databases.Sales, "dbo.Stock"), IStockRepository;

// Notes: the database makes the key, the writes are attributed to a user.
public class NoteKey : IEntityKey { public int Id { get; set; } }
/// <summary>
/// The user test expects UCre and DCre set on insert and kept on update, and UMaj and DMaj set on
/// both.
/// </summary>
public class Note : NoteKey, IUpdateTrackingEntity
{
    public string? Text { get; set; }
    public int UCre { get; set; }
    public DateTime DCre { get; set; }
    public int UMaj { get; set; }
    public DateTime DMaj { get; set; }
}
public record NoteModelKey : IDataModelKey { public int Id { get; set; } }
/// <summary>
/// Carries the same four tracking properties as Note, so the mapping fills them by name and the
/// returned model shows them.
/// </summary>
public record NoteModel : NoteModelKey, ITypedDataModel<NoteModelKey, NoteModel>
{
    public string? Text { get; set; }
    public int UCre { get; set; }
    public DateTime DCre { get; set; }
    public int UMaj { get; set; }
    public DateTime DMaj { get; set; }
}

public interface INoteRepository : IDataCrudOperationsWithUser<NoteModel, NoteModelKey>
{
    Task<bool> InsertManyAsync(IEnumerable<NoteModel> notes, UserId userId);
}
public sealed class NoteRepository(IRepositoryServicesAggregate services)
    : BaseCrudWithUserRepository<NoteModel, NoteModelKey, Note, NoteKey>(services, Databases.Sales, "dbo.Note"), INoteRepository
{
    /// <summary>
    /// One user is passed for the whole batch; the test expects it in UCre and UMaj of every row.
    /// </summary>
    public Task<bool> InsertManyAsync(IEnumerable<NoteModel> notes, UserId userId) => InternalInsertManyAsync(notes, userId);
}

// Tags: a composite key that the caller gives, the writes are attributed to a user.
public class TagKey : IEntityKey { public string? Scope { get; set; } public string? Code { get; set; } }
public class Tag : TagKey, IUpdateTrackingEntity
{
    public string? Title { get; set; }
    public int UCre { get; set; }
    public DateTime DCre { get; set; }
    public int UMaj { get; set; }
    public DateTime DMaj { get; set; }
}
public record TagModelKey : IDataModelKey { public string? Scope { get; set; } public string? Code { get; set; } }
public record TagModel : TagModelKey, ITypedDataModel<TagModelKey, TagModel>
{
    public string? Title { get; set; }
    public int UCre { get; set; }
    public DateTime DCre { get; set; }
    public int UMaj { get; set; }
    public DateTime DMaj { get; set; }
}

public interface ITagRepository : IDataCrudOperationsWithPkAndUser<TagModel, TagModelKey>
{
    Task<int?> GetSessionUserAsync();
}
public sealed class TagRepository(IRepositoryServicesAggregate services)
    : BaseCrudWithPkAndUserRepository<TagModel, TagModelKey, Tag, TagKey>(services, Databases.Sales, "dbo.Tag"), ITagRepository
{
    /// <summary>
    /// Translated to SELECT CONVERT_INT(SESSION_CONTEXT('UserID'));, which reads the connection's
    /// context dictionary and gives null when no value is held under that key.
    /// </summary>
    public Task<int?> GetSessionUserAsync() => DB.QuerySingleAsync<int?>("SELECT CONVERT(int, SESSION_CONTEXT(N'UserID'));");
}

// A key-only entity, and a key type with no property.
public class ProductTagKey : IEntityKey { public int ProductId { get; set; } public string? TagCode { get; set; } }
/// <summary>
/// An entity whose properties all belong to its key.
/// </summary>
public class ProductTag : ProductTagKey, IEntity;
public class EmptyKey : IEntityKey;
/// <summary>
/// An entity whose key type declares no property.
/// </summary>
public class Unkeyed : EmptyKey, IEntity { public string? Name { get; set; } }
