/*
 * Runs the repositories of Model.cs against SQLite files through the T-SQL translating connection.
 * Every table starts empty and identities start at 1, because each test gets a fresh
 * StandInServices. Each test resolves repositories from the single scope, writes through them and
 * reads back through the same or another repository; raw SQL only seeds rows. The tests cover
 * registration, reads, inserts with made or given keys, updates, deletes, user stamping,
 * all-or-nothing batches, transactions, and one transaction shared across two databases.
 */
using System.Data.Common;
using GallaTor.Data;
using GallaTor.Data.Repositories;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Monitoring;
using Microsoft.Extensions.DependencyInjection;

namespace Repositories.Tests;

public sealed class RepositoryTests : IDisposable
{
    /// <summary>
    /// Built anew for each test, since xUnit creates one instance of the class per test; Dispose
    /// deletes that test's folder.
    /// </summary>
    private readonly StandInServices _services = new();

    public void Dispose() => _services.Dispose();

    [Fact]
    public void RegisterRepositories_RegistersEachConcreteRepositoryUnderItsMainInterface()
    {
        // Keeps only descriptors whose implementation lives in this test namespace, keyed by
        // implementation type; ToDictionary would throw if one type were registered twice.
        var repositories = _services.Services.Where(d => d.ImplementationType?.Namespace == typeof(ProductRepository).Namespace)
                                             .ToDictionary(d => d.ImplementationType!, d => (d.ServiceType, d.Lifetime));

        Assert.Equal(typeof(IProductRepository), repositories[typeof(ProductRepository)].ServiceType);
        Assert.Equal(ServiceLifetime.Scoped, repositories[typeof(ProductRepository)].Lifetime);
        Assert.Equal(typeof(IProductCatalog), repositories[typeof(ProductCatalog)].ServiceType);
        Assert.Equal(typeof(IStockRepository), repositories[typeof(StockRepository)].ServiceType);
        Assert.Equal(typeof(INoteRepository), repositories[typeof(NoteRepository)].ServiceType);
        Assert.Equal(typeof(ITagRepository), repositories[typeof(TagRepository)].ServiceType);
        // The abstract catalog and the class with two unrelated interfaces are expected to be
        // skipped altogether.
        Assert.False(repositories.ContainsKey(typeof(AbstractCatalog)));
        Assert.False(repositories.ContainsKey(typeof(TwoCandidatesCatalog)));
        Assert.NotNull(_services.Get<IDbStore>());
        Assert.NotNull(_services.Get<ITableMappingCache>());
        Assert.NotNull(_services.Get<IRepositoryServicesAggregate>());
    }

    [Fact]
    public async Task GetAllAndGetById_ReadThroughSelectOnlyAndCrudRepositories()
    {
        // The N'' literals become plain SQLite strings, and the identity column numbers the rows 1
        // and 2, which the expected models below rely on.
        _services.Execute("Sales", "INSERT INTO dbo.Product (Name, Price) VALUES (N'Pen', 2), (N'Book', 15);");
        var catalog = _services.Get<IProductCatalog>();
        var products = _services.Get<IProductRepository>();

        var expected = new[] { new ProductModel { Id = 1, Name = "Pen", Price = 2 }, new ProductModel { Id = 2, Name = "Book", Price = 15 } };
        // Sequence equality is ordered, so both repositories are expected to return rows in
        // insertion order.
        Assert.Equal(expected, await catalog.GetAllAsync());
        Assert.Equal(expected, await products.GetAllAsync());
        Assert.Equal(expected[1], await catalog.GetByIdAsync(new ProductModelKey { Id = 2 }));
        Assert.Equal(expected[0], await products.GetByIdAsync(new ProductModelKey { Id = 1 }));
        // Id 3 was never inserted, so the read is expected to give null rather than throw.
        Assert.Null(await catalog.GetByIdAsync(new ProductModelKey { Id = 3 }));
    }

    [Fact]
    public async Task Insert_TheDatabaseMakesTheKey()
    {
        var products = _services.Get<IProductRepository>();

        // Ids come from INTEGER PRIMARY KEY in SQLite, so Pen takes 1, Book's key is expected to
        // be 2 and Ink's model to come back with Id 3.
        Assert.True(await products.InsertAsync(new ProductModel { Name = "Pen", Price = 2 }));
        // The expected key is a plain ProductModelKey, so the method must return that runtime type
        // for record equality to hold.
        Assert.Equal(new ProductModelKey { Id = 2 }, await products.InsertGetKeyAsync(new ProductModel { Name = "Book", Price = 15 }));
        Assert.Equal(new ProductModel { Id = 3, Name = "Ink", Price = 4 }, await products.InsertGetDataModelAsync(new ProductModel { Name = "Ink", Price = 4 }));
        Assert.Equal(["Pen", "Book", "Ink"], (await products.GetAllAsync()).Select(p => p.Name));
    }

    [Fact]
    public async Task InsertWithPk_StoresTheCompositeKeyGiven()
    {
        var stocks = _services.Get<IStockRepository>();
        var south = new StockModel { Warehouse = "South", ProductId = 7, Quantity = 3 };

        // No identity is involved: the stored key is exactly the Warehouse and ProductId passed.
        Assert.True(await stocks.InsertWithPkAsync(new StockModel { Warehouse = "North", ProductId = 7, Quantity = 5 }));
        Assert.Equal(south, await stocks.InsertGetDataModelWithPkAsync(south));
        Assert.Equal(5, (await stocks.GetByIdAsync(new StockModelKey { Warehouse = "North", ProductId = 7 })).Quantity);
    }

    [Fact]
    public async Task Update_GivesTheStoredRow_OrFalseAndNullForAnUnknownKey()
    {
        var products = _services.Get<IProductRepository>();
        await products.InsertAsync(new ProductModel { Name = "Pen", Price = 2 });

        // Id 1 exists after the insert above; the next update then moves Price from 3 to 4 and is
        // expected to return the stored row.
        Assert.True(await products.UpdateAsync(new ProductModel { Id = 1, Name = "Pencil", Price = 3 }));
        var updated = new ProductModel { Id = 1, Name = "Pencil", Price = 4 };
        Assert.Equal(updated, await products.UpdateGetDataModelAsync(updated));
        Assert.Equal(updated, await products.GetByIdAsync(new ProductModelKey { Id = 1 }));
        // Id 9 matches no row, so the bool form gives false and the model form gives null, instead
        // of throwing.
        Assert.False(await products.UpdateAsync(new ProductModel { Id = 9, Name = "None", Price = 0 }));
        Assert.Null(await products.UpdateGetDataModelAsync(new ProductModel { Id = 9, Name = "None", Price = 0 }));
    }

    [Fact]
    public async Task Delete_RemovesTheRowOnce()
    {
        var products = _services.Get<IProductRepository>();
        var key = await products.InsertGetKeyAsync(new ProductModel { Name = "Pen", Price = 2 });

        // The first delete removes the row; the second finds nothing and is expected to give
        // false.
        Assert.True(await products.DeleteAsync(key));
        Assert.False(await products.DeleteAsync(key));
        Assert.Empty(await products.GetAllAsync());
    }

    [Fact]
    public async Task WritesWithUser_StampCreationOnInsertAndUpdateOnUpdate()
    {
        var notes = _services.Get<INoteRepository>();
        var inserted = await notes.InsertGetDataModelAsync(new NoteModel { Text = "Draft" }, new UserId(7));
        Assert.Equal((7, 7), (inserted.UCre, inserted.UMaj));
        Assert.NotEqual(default, inserted.DCre);
        Assert.Equal(inserted.DCre, inserted.DMaj);

        // The pause lets the clock move on, so the DMaj written by the update can be strictly
        // later than the insert's.
        await Task.Delay(20);
        var updated = await notes.UpdateGetDataModelAsync(inserted with { Text = "Final" }, new UserId(9));
        // The update is expected to keep UCre and DCre from the insert and to set UMaj to the new
        // user, 9.
        Assert.Equal((7, inserted.DCre, 9, "Final"), (updated.UCre, updated.DCre, updated.UMaj, updated.Text));
        Assert.True(updated.DMaj > inserted.DMaj);

        var tags = _services.Get<ITagRepository>();
        var tag = await tags.InsertGetDataModelWithPkAsync(new TagModel { Scope = "Shop", Code = "NEW", Title = "New" }, new UserId(7));
        Assert.True(await tags.UpdateAsync(tag with { Title = "Newest" }, new UserId(9)));
        var stored = await tags.GetByIdAsync(new TagModelKey { Scope = "Shop", Code = "NEW" });
        Assert.Equal(("Newest", 7, tag.DCre, 9), (stored.Title, stored.UCre, stored.DCre, stored.UMaj));

        // A write that fails still closes its session, so the user's identifier does not outlive it.
        await Assert.ThrowsAnyAsync<DbException>(() => tags.InsertWithPkAsync(tag, new UserId(5)));
        // The insert above repeats the (Shop, NEW) primary key, so it fails; CONVERT_INT then
        // yields null because no UserID value is left in the context.
        Assert.Null(await tags.GetSessionUserAsync());
        // Title is NOT NULL in dbo.Tag, so setting it to null makes the update fail in the
        // database.
        await Assert.ThrowsAnyAsync<DbException>(() => tags.UpdateAsync(tag with { Title = null }, new UserId(5)));
        Assert.Null(await tags.GetSessionUserAsync());
    }

    [Fact]
    public async Task Batches_CommitAllRowsOrNone()
    {
        var products = _services.Get<IProductRepository>();

        Assert.True(await products.InsertManyAsync([new() { Name = "Pen", Price = 2 }, new() { Name = "Book", Price = 15 }]));
        Assert.True(await products.UpdateManyAsync([new() { Id = 1, Name = "Pen", Price = 3 }, new() { Id = 2, Name = "Book", Price = 16 }]));
        // The second row breaks the NOT NULL on Name, so the batch is expected to give false and
        // leave Ink unstored as well.
        Assert.False(await products.InsertManyAsync([new() { Name = "Ink", Price = 4 }, new() { Name = null, Price = 1 }]));
        // Id 9 does not exist, so the batch is expected to fail and keep row 1.
        Assert.False(await products.DeleteManyAsync([new() { Id = 1 }, new() { Id = 9 }]));
        // The prices 3 and 16 are those of the successful UpdateManyAsync; neither failed batch
        // changed them.
        Assert.Equal([3, 16], (await products.GetAllAsync()).Select(p => p.Price));
        Assert.True(await products.DeleteManyAsync([new() { Id = 1 }, new() { Id = 2 }]));
        Assert.Empty(await products.GetAllAsync());

        var notes = _services.Get<INoteRepository>();
        Assert.True(await notes.InsertManyAsync([new() { Text = "A" }, new() { Text = "B" }], new UserId(5)));
        Assert.All(await notes.GetAllAsync(), note => Assert.Equal((5, 5), (note.UCre, note.UMaj)));
    }

    [Fact]
    public async Task Transactions_RollBackOrCommit_AndASecondBeginCommitsNothing()
    {
        var products = _services.Get<IProductRepository>();
        var catalog = _services.Get<IProductCatalog>();

        // BeginTransaction returns the guid that later calls pass back; rolling back with it
        // discards the Pen insert.
        var rolledBack = products.BeginTransaction();
        await products.InsertAsync(new ProductModel { Name = "Pen", Price = 2 });
        products.RollbackTransaction(rolledBack);
        Assert.Empty(await products.GetAllAsync());

        var committed = products.BeginTransaction();
        await products.InsertAsync(new ProductModel { Name = "Book", Price = 15 });
        // A begin while a transaction runs is expected to return a new guid that is not valid;
        // committing with it does nothing, and the first transaction stays open.
        var second = products.BeginTransaction();
        Assert.NotEqual(committed, second);
        Assert.False(products.IsValidTransGuid(second));
        Assert.True(products.IsValidTransGuid(committed));
        products.CommitTransaction(second);
        Assert.True(products.IsTransactionRunning);
        // The catalog reads through its own repository and is expected not to see Book before the
        // commit.
        Assert.Empty(await catalog.GetAllAsync());

        var progress = new TickProgress();
        // The commit is expected to tick the progress exactly once.
        products.CommitTransaction(committed, progress);
        Assert.Equal(1, progress.Ticks);
        Assert.False(products.IsTransactionRunning);
        Assert.Equal(["Book"], (await catalog.GetAllAsync()).Select(p => p.Name));
    }

    [Fact]
    public async Task JoinExternalTransaction_SpansTwoDatabases_UntilDetached()
    {
        var products = _services.Get<IProductRepository>();
        var archive = _services.Get<IArchivedProductRepository>();

        var transaction = products.BeginTransaction();
        // The archive repository takes over the products repository's running transaction, and its
        // TransactionGuid is expected to match.
        archive.JoinExternalTransaction(products);
        Assert.True(archive.HasExternalTransactionRunning);
        Assert.Equal(transaction, archive.TransactionGuid);
        await products.InsertAsync(new ProductModel { Name = "Pen", Price = 2 });
        // Open attaches each other .db file of the folder under its file name, so on a Sales
        // connection a name written [Archive].dbo.Product translates to Archive."dbo.Product" and
        // is reachable.
        await archive.InsertAsync(new ProductModel { Name = "Old pen", Price = 1 });
        Assert.Equal(["Old pen"], (await archive.GetAllAsync()).Select(p => p.Name));
        Assert.Equal(["Pen"], (await products.GetAllAsync()).Select(p => p.Name));
        // Rows are dynamic, so Origin and Name are read by column name and formatted into one
        // string for comparison.
        Assert.Equal(["dbo.Product: Old pen"], (await archive.GetOriginsAsync()).Select(r => (string)$"{r.Origin}: {r.Name}"));
        // Rolling back with the products guid is expected to undo the archive insert too, since
        // both ran in one transaction.
        products.RollbackTransaction(transaction);

        // After detaching, the archive repository writes on its own again, and the row lands only
        // in Archive.
        archive.DetachExternalTransaction();
        Assert.Empty(await products.GetAllAsync());
        Assert.Empty(await archive.GetAllAsync());
        Assert.True(await archive.InsertAsync(new ProductModel { Name = "Old book", Price = 9 }));
        Assert.Equal(["Old book"], (await archive.GetAllAsync()).Select(p => p.Name));
        Assert.Empty(await products.GetAllAsync());
    }

    [Fact]
    public void RepositoryWithoutConnectionString_CannotBeResolved()
    {
        // The missing connection string is expected to surface at resolution, as an
        // InvalidOperationException whose message quotes the database name.
        var error = Assert.Throws<InvalidOperationException>(() => _services.Get<IMissingDatabaseCatalog>());

        Assert.Contains("'Missing'", error.Message);
    }
}
