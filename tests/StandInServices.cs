/*
 * Creates a temporary folder per instance holding Sales.db and Archive.db, built from T-SQL
 * schemas. Then it wires a service collection as a caller would: logging, a Mapster-based IMapper,
 * one connection string per database, SqlServerStandInFactory as DbProviderFactory, and
 * RegisterRepositories. Services resolve from one scope kept for the instance's life. Dispose
 * releases the scope and provider before deleting the folder.
 */
using System.Data.Common;
using Dapper;
using GallaTor.Domain.Startup;
using GallaTor.Mapping;
using Mapster;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SqlServerStandIn;

namespace Repositories.Tests;

/// <summary>
/// The services as a caller registers them, over the SQL Server stand-in in a fresh temporary folder.
/// </summary>
public sealed class StandInServices : IDisposable
{
    /// <summary>
    /// The translating command turns INT IDENTITY(1,1) into INTEGER and quotes each dbo. name, so
    /// SQLite numbers the Product and Note rows from 1.
    /// </summary>
    private const string SalesSchema = """
        CREATE TABLE dbo.Product (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(50) NOT NULL, Price INT NOT NULL);
        CREATE TABLE dbo.Stock (Warehouse NVARCHAR(20) NOT NULL, ProductId INT NOT NULL, Quantity INT NOT NULL, PRIMARY KEY (Warehouse, ProductId));
        CREATE TABLE dbo.Note (Id INT IDENTITY(1,1) PRIMARY KEY, Text NVARCHAR(200) NOT NULL,
            UCre INT NOT NULL, DCre DATETIME NOT NULL, UMaj INT NOT NULL, DMaj DATETIME NOT NULL);
        CREATE TABLE dbo.Tag (Scope NVARCHAR(20) NOT NULL, Code NVARCHAR(20) NOT NULL, Title NVARCHAR(50) NOT NULL,
            UCre INT NOT NULL, DCre DATETIME NOT NULL, UMaj INT NOT NULL, DMaj DATETIME NOT NULL, PRIMARY KEY (Scope, Code));
        """;

    private const string ArchiveSchema = "CREATE TABLE dbo.Product (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(50) NOT NULL, Price INT NOT NULL);";

    private readonly string _folder = Directory.CreateTempSubdirectory("repositories-tests-").FullName;
    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;

    public StandInServices()
    {
        // The schemas run before the provider is built; each Execute creates its .db file in the
        // folder when the connection first opens.
        Execute("Sales", SalesSchema);
        Execute("Archive", ArchiveSchema);

        Services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IMapper, AdaptMapper>()
            .AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:Sales"] = ConnectionString("Sales"),
                ["ConnectionStrings:Archive"] = ConnectionString("Archive"),
            }).Build())
            .AddSingleton<DbProviderFactory>(SqlServerStandInFactory.Instance)
            .RegisterRepositories(NullLoggerFactory.Instance);
        _provider = Services.BuildServiceProvider();
        _scope = _provider.CreateScope();
    }

    public IServiceCollection Services { get; }

    /// <summary>
    /// Every call resolves from the same scope, so a scoped repository comes back as one instance
    /// for the whole object.
    /// </summary>
    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Runs T-SQL on its own connection to the database.
    /// </summary>
    public void Execute(string database, string sql)
    {
        using var connection = SqlServerStandInFactory.Instance.CreateConnection();
        connection.ConnectionString = ConnectionString(database);
        connection.Execute(sql);
    }

    public void Dispose()
    {
        _scope.Dispose();
        _provider.Dispose();
        // The scope and provider go first so the services they own are disposed before the files
        // are removed; pooling is off in the SQLite connection string, so closed connections keep
        // no file open.
        Directory.Delete(_folder, recursive: true);
    }

    private string ConnectionString(string database) => $"Data Source={_folder};Database={database}";

    private sealed class AdaptMapper : IMapper
    {
        public TDestination Map<TDestination>(object? source) => source.Adapt<TDestination>();
    }
}
