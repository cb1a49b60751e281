using System.Data;
using GallaTor.Monitoring;

namespace GallaTor.Data.Constructs;

/// <summary>
/// A transaction of a worker or a repository, that another one can join.
/// </summary>
public interface IDapperDbTransaction
{
    /// <summary>
    /// Whether a transaction, its own or a joined one, is running.
    /// </summary>
    bool IsTransactionRunning { get; }

    /// <summary>
    /// Whether a transaction of another one is joined.
    /// </summary>
    bool HasExternalTransactionRunning { get; }

    /// <summary>
    /// The running transaction, or null.
    /// </summary>
    IDbTransaction? Transaction { get; }

    /// <summary>
    /// The identifier of the running transaction.
    /// </summary>
    Guid TransactionGuid { get; }

    /// <summary>
    /// Runs the statements in the transaction of <paramref name="dbWorker"/> until <see cref="DetachExternalTransaction"/>.
    /// </summary>
    void JoinExternalTransaction(IDapperDbTransaction dbWorker);

    /// <summary>
    /// Leaves the joined transaction.
    /// </summary>
    void DetachExternalTransaction();

    /// <summary>
    /// Starts a transaction and returns its identifier.
    /// </summary>
    Guid BeginTransaction();

    /// <summary>
    /// Starts a transaction with the isolation level and returns its identifier.
    /// </summary>
    Guid BeginTransaction(IsolationLevel eLevelIsolation);

    /// <summary>
    /// Starts a transaction and returns its identifier.
    /// </summary>
    Task<Guid> BeginTransactionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts a transaction with the isolation level and returns its identifier.
    /// </summary>
    Task<Guid> BeginTransactionAsync(IsolationLevel eLevelIsolation, CancellationToken cancellationToken = default);

    /// <summary>
    /// Commits the transaction of the identifier.
    /// </summary>
    void CommitTransaction(Guid uid);

    /// <summary>
    /// Commits the transaction of the identifier, then ticks the progress.
    /// </summary>
    void CommitTransaction(Guid uid, TickProgress progress);

    /// <summary>
    /// Whether the identifier is that of the running transaction.
    /// </summary>
    bool IsValidTransGuid(Guid uid);

    /// <summary>
    /// Rolls back the transaction of the identifier.
    /// </summary>
    void RollbackTransaction(Guid uid);

    /// <summary>
    /// Rolls back the transaction of the identifier, then ticks the progress.
    /// </summary>
    void RollbackTransaction(Guid uid, TickProgress progress);
}
