using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Dapper;
using GallaTor.Data.Constructs;
using GallaTor.Monitoring;

namespace GallaTor.Data.DataWorkers;

/// <summary>
/// Runs the statements of a repository through Dapper, on its connection and inside its current transaction, its own
/// or a joined one.
/// </summary>
public class DapperDBWorker : IDapperDbTransaction
{
    /// <summary>
    /// The worker that began each running transaction, so that a worker can join the transaction of a repository too.
    /// </summary>
    private static readonly ConditionalWeakTable<IDbTransaction, DapperDBWorker> TransactionOwners = [];

    private readonly DbConnection _connection;
    private readonly DBId _dbUid;
    private DbTransaction? _transaction;
    private Guid _transactionGuid;
    private bool _transactionOpenedConnection;
    private DapperDBWorker? _externalOwner;

    /// <summary>
    /// Instanciate a <see cref="DapperDBWorker"/> on a connection to the database.
    /// </summary>
    public DapperDBWorker(DbConnection connection, DBId dbUid)
    {
        _connection = connection;
        _dbUid = dbUid;
    }

    /// <summary>
    /// The database of the running transaction's owner when a transaction is joined, else the worker's own.
    /// </summary>
    public DBId DbUid => _externalOwner?.DbUid ?? _dbUid;

    /// <summary>
    /// The name of the database of the worker's own connection.
    /// </summary>
    public string DatabaseName => _connection.Database;

    /// <inheritdoc/>
    public bool IsTransactionRunning => Transaction is not null;

    /// <inheritdoc/>
    public bool HasExternalTransactionRunning => _externalOwner is not null;

    /// <inheritdoc/>
    public IDbTransaction? Transaction => _externalOwner?.Transaction ?? _transaction;

    /// <inheritdoc/>
    public Guid TransactionGuid => _externalOwner?.TransactionGuid ?? _transactionGuid;

    /// <summary>
    /// The connection the statements run on: the joined transaction's, else the worker's own.
    /// </summary>
    private DbConnection Connection => _externalOwner?._connection ?? _connection;

    /// <inheritdoc/>
    public void JoinExternalTransaction(IDapperDbTransaction dbWorker)
    {
        _externalOwner = dbWorker.Transaction is { } transaction && TransactionOwners.TryGetValue(transaction, out var owner)
            ? owner
            : throw new InvalidOperationException("Aucune transaction en cours à rejoindre.");
    }

    /// <inheritdoc/>
    public void DetachExternalTransaction()
    {
        _externalOwner = null;
    }

    /// <inheritdoc/>
    public Guid BeginTransaction()
    {
        return BeginTransaction(IsolationLevel.Unspecified);
    }

    /// <inheritdoc/>
    public Guid BeginTransaction(IsolationLevel eLevelIsolation)
    {
        _transactionOpenedConnection = _connection.State == ConnectionState.Closed;
        if (_transactionOpenedConnection)
        {
            _connection.Open();
        }

        _transaction = _connection.BeginTransaction(eLevelIsolation);
        TransactionOwners.Add(_transaction, this);
        _transactionGuid = Guid.NewGuid();
        return _transactionGuid;
    }

    /// <inheritdoc/>
    public Task<Guid> BeginTransactionAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(BeginTransaction());
    }

    /// <inheritdoc/>
    public Task<Guid> BeginTransactionAsync(IsolationLevel eLevelIsolation, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(BeginTransaction(eLevelIsolation));
    }

    /// <inheritdoc/>
    public bool IsValidTransGuid(Guid uid)
    {
        return _transaction is not null && uid == _transactionGuid;
    }

    /// <inheritdoc/>
    public void CommitTransaction(Guid uid)
    {
        if (IsValidTransGuid(uid))
        {
            _transaction!.Commit();
            EndTransaction();
        }
    }

    /// <inheritdoc/>
    public void CommitTransaction(Guid uid, TickProgress progress)
    {
        CommitTransaction(uid);
        progress.Tick();
    }

    /// <inheritdoc/>
    public void RollbackTransaction(Guid uid)
    {
        if (IsValidTransGuid(uid))
        {
            _transaction!.Rollback();
            EndTransaction();
        }
    }

    /// <inheritdoc/>
    public void RollbackTransaction(Guid uid, TickProgress progress)
    {
        RollbackTransaction(uid);
        progress.Tick();
    }

    /// <summary>
    /// Opens the connection of the statements when it is closed.
    /// </summary>
    /// <returns>The connection that was opened, for <see cref="CloseDbSession"/>, or null.</returns>
    public async Task<DbConnection?> StartDbSessionAsync(CancellationToken cancellationToken = default)
    {
        var connection = Connection;
        if (connection.State != ConnectionState.Closed)
        {
            return null;
        }

        await connection.OpenAsync(cancellationToken);
        return connection;
    }

    /// <summary>
    /// Closes the connection that <see cref="StartDbSessionAsync"/> opened, if any.
    /// </summary>
    public void CloseDbSession(DbConnection? openedConnection)
    {
        openedConnection?.Close();
    }

    /// <summary>
    /// Sets a value of the session context of the connection (<c>SESSION_CONTEXT</c>).
    /// </summary>
    public void SetSessionContext(string key, object? value)
    {
        Connection.Execute(Command("EXEC sp_set_session_context @key, @value;", new { key, value }, CancellationToken.None));
    }

    /// <summary>
    /// Runs a query and returns its rows.
    /// </summary>
    public Task<IEnumerable<dynamic>> QueryAsync(string sql, object? param = null, CancellationToken cancellationToken = default)
    {
        return Connection.QueryAsync(Command(sql, param, cancellationToken));
    }

    /// <summary>
    /// Runs a query that returns exactly one row.
    /// </summary>
    public Task<dynamic> QuerySingleAsync(string sql, object? param = null, CancellationToken cancellationToken = default)
    {
        return Connection.QuerySingleAsync(Command(sql, param, cancellationToken));
    }

    /// <summary>
    /// Runs a query that returns exactly one row, as a <typeparamref name="T"/>.
    /// </summary>
    public Task<T> QuerySingleAsync<T>(string sql, object? param = null, CancellationToken cancellationToken = default)
    {
        return Connection.QuerySingleAsync<T>(Command(sql, param, cancellationToken));
    }

    /// <summary>
    /// Runs a query that returns one row or none.
    /// </summary>
    public Task<dynamic?> QuerySingleOrDefaultAsync(string sql, object? param = null, CancellationToken cancellationToken = default)
    {
        return Connection.QuerySingleOrDefaultAsync(Command(sql, param, cancellationToken));
    }

    /// <summary>
    /// Runs a query that returns one row or none, as a <typeparamref name="T"/>.
    /// </summary>
    public Task<T?> QuerySingleOrDefaultAsync<T>(string sql, object? param = null, CancellationToken cancellationToken = default)
    {
        return Connection.QuerySingleOrDefaultAsync<T>(Command(sql, param, cancellationToken));
    }

    /// <summary>
    /// Runs a statement and returns the number of rows it changed.
    /// </summary>
    public Task<int> ExecuteAsync(string sql, object? param = null, CancellationToken cancellationToken = default)
    {
        return Connection.ExecuteAsync(Command(sql, param, cancellationToken));
    }

    private CommandDefinition Command(string sql, object? param, CancellationToken cancellationToken)
    {
        return new CommandDefinition(sql, param, Transaction, cancellationToken: cancellationToken);
    }

    private void EndTransaction()
    {
        _transaction!.Dispose();
        _transaction = null;
        _transactionGuid = Guid.Empty;
        if (_transactionOpenedConnection)
        {
            _connection.Close();
        }
    }
}
