/*
 * Turns a DBId into a worker. It looks up the connection string by the database's name and returns
 * null when the configuration has none. Otherwise it makes a connection from the registered
 * provider factory and builds the requested worker type by reflection. NewSelectOnlyWorker differs
 * only by adding ApplicationIntent=ReadOnly to the string.
 */
using System.Data.Common;
using GallaTor.Data.DataWorkers;
using GallaTor.Data.Startup;

namespace GallaTor.Data;

/// <summary>
/// Makes the workers on connections from the registered <see cref="DbProviderFactory"/>, with the connection strings
/// of the <see cref="DBSettingsStore"/>.
/// </summary>
public sealed class DBStore : IDbStore
{
    private readonly DBSettingsStore _settingsStore;
    private readonly DbProviderFactory _providerFactory;

    /// <inheritdoc/>
    public DBStore(DBSettingsStore settingsStore, DbProviderFactory providerFactory)
    {
        _settingsStore = settingsStore;
        _providerFactory = providerFactory;
    }

    /// <inheritdoc/>
    public T? NewWorker<T>(DBId dbId) where T : DapperDBWorker
    {
        var connectionString = _settingsStore.GetConnectionString(dbId);
        return connectionString is null ? null : CreateWorker<T>(dbId, connectionString);
    }

    /// <inheritdoc/>
    public T? NewSelectOnlyWorker<T>(DBId dbId) where T : DapperDBWorker
    {
        var connectionString = _settingsStore.GetConnectionString(dbId);
        if (connectionString is null)
        {
            return null;
        }

        // Going through the builder keeps the string's other keys and overwrites any
        // ApplicationIntent already in it.
        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
        builder["ApplicationIntent"] = "ReadOnly";
        return CreateWorker<T>(dbId, builder.ConnectionString);
    }

    private T CreateWorker<T>(DBId dbId, string connectionString) where T : DapperDBWorker
    {
        var connection = _providerFactory.CreateConnection()!;
        connection.ConnectionString = connectionString;
        // T needs a public constructor taking (DbConnection, DBId), as DapperDBWorker has, or this
        // throws. The connection is left closed for the worker to open.
        return (T)Activator.CreateInstance(typeof(T), connection, dbId)!;
    }
}
