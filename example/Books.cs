using GallaTor.Data;
using GallaTor.Data.Repositories;
using GallaTor.Domain.DataModels;
using GallaTor.Domain.Entities;
using GallaTor.Domain.Repositories;

namespace Example;

/// <summary>
/// The key of a row of dbo.Book.
/// </summary>
public class BookKey : IEntityKey
{
    public int Id { get; set; }
}

/// <summary>
/// A row of dbo.Book, with its tracking columns.
/// </summary>
public class Book : BookKey, IUpdateTrackingEntity
{
    public string Title { get; set; } = string.Empty;
    public int UCre { get; set; }
    public DateTime DCre { get; set; }
    public int UMaj { get; set; }
    public DateTime DMaj { get; set; }
}

/// <summary>
/// The key of a book, as the application knows it.
/// </summary>
public record BookModelKey : IDataModelKey
{
    public int Id { get; set; }
}

/// <summary>
/// A book, as the application knows it.
/// </summary>
public record BookModel : BookModelKey, ITypedDataModel<BookModelKey, BookModel>
{
    public string Title { get; set; } = string.Empty;
    public int UCre { get; set; }
    public DateTime DCre { get; set; }
    public int UMaj { get; set; }
    public DateTime DMaj { get; set; }
}

/// <summary>
/// The books, each write attributed to a user.
/// </summary>
public interface IBookRepository : IDataCrudOperationsWithUser<BookModel, BookModelKey>
{
}

/// <summary>
/// The books of the database "Library", registered by RegisterRepositories under <see cref="IBookRepository"/>.
/// </summary>
public sealed class BookRepository(IRepositoryServicesAggregate services)
    : BaseCrudWithUserRepository<BookModel, BookModelKey, Book, BookKey>(services, new DBId("Library"), "dbo.Book"), IBookRepository
{
}
