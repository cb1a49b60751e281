using GallaTor.Data.DataWorkers;

namespace GallaTor.Data;

/// <summary>
/// Makes the workers that reach a database.
/// </summary>
public interface IDbStore
{
    /// <summary>
    /// Makes a worker on a new connection to the database, or null when it has no connection string.
    /// </summary>
    T? NewWorker<T>(DBId dbId) where T : DapperDBWorker;

    /// <summary>
    /// Makes a worker on a new read-only connection to the database, or null when it has no connection string.
    /// </summary>
    T? NewSelectOnlyWorker<T>(DBId dbId) where T : DapperDBWorker;
}
