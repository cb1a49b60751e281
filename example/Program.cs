/*
 * Runs the book repository end to end against a fresh database folder. It registers logging, a
 * Mapster mapper, the "Library" connection string and a provider factory, then lets
 * RegisterRepositories add the repositories. It creates dbo.Book with a plain Dapper statement
 * before resolving IBookRepository from a scope. It then inserts two books as user 7, reads one
 * back, updates it as user 9, lists all, deletes the second and counts the rest.
 */
using System.Data.Common;
using Dapper;
using Example;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Domain.Startup;
using GallaTor.Mapping;
using Mapster;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SqlServerStandIn;

// The databases of the SQL Server stand-in live in a folder of the example's own, emptied at each start.
var folder = Path.Combine(AppContext.BaseDirectory, "databases");
if (Directory.Exists(folder))
{
    Directory.Delete(folder, recursive: true);
}
Directory.CreateDirectory(folder);
// The Database name must match the configuration key ConnectionStrings:Library and the
// repository's DBId("Library"), since DBSettingsStore looks the string up by that name.
var connectionString = $"Data Source={folder};Database=Library";

// What a caller registers: logging, its mapper, the connection strings and, here, the stand-in's factory.
using var loggerFactory = LoggerFactory.Create(logging => logging.AddSimpleConsole(options => options.SingleLine = true));
// The DbProviderFactory is added before RegisterRepositories, so any TryAddSingleton of
// SqlClientFactory, as in RegisterDBSettingsStore, finds it and leaves it in place.
var services = new ServiceCollection()
    .AddSingleton(loggerFactory)
    .AddSingleton<IMapper, AdaptMapper>()
    .AddSingleton<IConfiguration>(new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:Library"] = connectionString })
        .Build())
    .AddSingleton<DbProviderFactory>(SqlServerStandInFactory.Instance)
    .RegisterRepositories(loggerFactory);

using (var connection = SqlServerStandInFactory.Instance.CreateConnection())
{
    connection.ConnectionString = connectionString;
    // The columns match the Book entity's properties, and IDENTITY(1,1) on an emptied folder gives
    // the two inserts the Ids 1 and 2.
    connection.Execute("""
        CREATE TABLE dbo.Book (Id INT IDENTITY(1,1) PRIMARY KEY, Title NVARCHAR(100) NOT NULL,
            UCre INT NOT NULL, DCre DATETIME NOT NULL, UMaj INT NOT NULL, DMaj DATETIME NOT NULL);
        """);
}

using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var books = scope.ServiceProvider.GetRequiredService<IBookRepository>();
var alice = new UserId(7);
var bob = new UserId(9);

var first = await books.InsertGetDataModelAsync(new BookModel { Title = "Germinal" }, alice);
Print("Inserted", first);
var second = await books.InsertGetDataModelAsync(new BookModel { Title = "Nana" }, alice);
Print("Inserted", second);
Print("Read", await books.GetByIdAsync(new BookModelKey { Id = first.Id }));
// The with-expression keeps first's Id, so this updates row 1 and attributes it to user 9.
Print("Updated", await books.UpdateGetDataModelAsync(first with { Title = "Germinal (1885)" }, bob));
foreach (var book in await books.GetAllAsync())
{
    Print("Listed", book);
}
// A BookModel is a BookModelKey, so second serves as the key directly.
Console.WriteLine($"Deleted book #{second.Id}: {await books.DeleteAsync(second)}");
Console.WriteLine($"Books left: {(await books.GetAllAsync()).Count}");

static void Print(string what, BookModel book) => Console.WriteLine(
    $"{what,-8} book #{book.Id} \"{book.Title}\": created by user {book.UCre} at {book.DCre:HH:mm:ss.fff}, updated by user {book.UMaj} at {book.DMaj:HH:mm:ss.fff}");

/// <summary>
/// The caller's mapper, over Mapster.
/// </summary>
internal sealed class AdaptMapper : IMapper
{
    public TDestination Map<TDestination>(object? source) => source.Adapt<TDestination>();
}
