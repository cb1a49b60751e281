/*
 * Brackets each inherited insert and update of RootUpdatableRepository with a per-call user
 * context. Every method takes the same steps in the same order: await a new session from DB, store
 * userId.UsrId under Constants.SESSION_USER_ID, await the matching base method with the same input
 * and token, then close the session in finally. Nothing is kept between calls, and the user
 * arrives as an argument each time, so one instance can write for different users in turn.
 * Whatever the base method returns or throws reaches the caller unchanged.
 */
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Domain.DataModels;
using GallaTor.Domain.Entities;

namespace GallaTor.Data.Repositories;

/// <summary>
/// Base for repositories whose writes must be attributed to a user. Each insert or update overload
/// opens a database session, stores the user's identifier in the session context under "UserID",
/// runs the matching base operation in that session, and then closes the session, even when the
/// operation throws. The overloads differ only in the base call they wrap and in what they return.
/// </summary>
public abstract class RootUpdatableWithUserRepository<TDataModel, TDataModelKey,
    TEntity, TEntityKey> :
    RootUpdatableRepository<TDataModel, TDataModelKey,
        TEntity, TEntityKey>
        where TDataModel : class, ITypedDataModel<TDataModelKey, TDataModel>
        where TDataModelKey : class, IDataModelKey
        where TEntity : IEntity
        where TEntityKey : IEntityKey
{
    #region Constructors

    /// <summary>
    /// Constructs a new RootUpdatableWithUserRepository object.
    /// </summary>
    /// <param name="services">The object that holds instances of the commonly-used
    /// data services objects.</param>
    /// <param name="dbUid">The unique identifier of the database with which the
    /// repository should work.</param>
    /// <param name="sqlTableName">The name of the SQL Server table which will be mapped
    /// to the .NET CLR data model class represented by the TDataModel generic
    /// parameter.</param>
    protected RootUpdatableWithUserRepository(IRepositoryServicesAggregate services, DBId dbUid,
        string sqlTableName) : base(services, dbUid, sqlTableName)
    {
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Returns the base insert's Boolean as is; the only added work is the session and user context
    /// around that call.
    /// </summary>
    protected async Task<Boolean> InternalInsertAsync(TDataModel dataModel,
        UserId userId, CancellationToken cancellationToken = default)
    {
        // Started before the try: if opening the session throws or is cancelled, there is no
        // session to close and the finally block is not reached.
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            // Set before the base call so the write runs with the user in the context; because it
            // is inside the try, a failure while reading userId.UsrId or setting the value still
            // leads to the session being closed.
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            // The await must stay inside the try: handing back the task unawaited would let the
            // finally close the session while the insert could still be running.
            return await base.InternalInsertAsync(dataModel, cancellationToken);
        }
        finally
        {
            // The session is closed only once the base call has returned or thrown, so the context
            // stays in place for the whole write and does not outlive it.
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Entity form of the overload above; session handling and the order of steps are identical.
    /// </summary>
    protected async Task<Boolean> InternalInsertAsync(TEntity entity, UserId userId,
        CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertAsync(entity, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Hands back the base method's nullable key, so a null from the base reaches the caller after
    /// the session has been closed.
    /// </summary>
    protected async Task<TDataModelKey?> InternalInsertGetKeyAsync(TDataModel dataModel,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertGetKeyAsync(dataModel, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Entity form; the result is still typed TDataModelKey, not TEntityKey.
    /// </summary>
    protected async Task<TDataModelKey?> InternalInsertGetKeyAsync(TEntity entity,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertGetKeyAsync(entity, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Returns whatever data model the base insert yields, or null, only after the finally has
    /// closed the session.
    /// </summary>
    protected async Task<TDataModel?> InternalInsertGetDataModelAsync(TDataModel dataModel,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertGetDataModelAsync(dataModel, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Takes an entity but, like the data model overload, yields a TDataModel.
    /// </summary>
    protected async Task<TDataModel?> InternalInsertGetDataModelAsync(TEntity entity,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertGetDataModelAsync(entity, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// One session and one context value cover the whole sequence, so the batch runs with a single
    /// user; an empty sequence still opens a session and sets the user before deferring to the base
    /// method.
    /// </summary>
    protected async Task<Boolean> InternalInsertManyAsync(IEnumerable<TDataModel> dataModels,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            // The sequence is not enumerated here; any enumeration the base method does happens
            // while the session is still open.
            return await base.InternalInsertManyAsync(dataModels, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Entity batch form with the same single-session rule.
    /// </summary>
    protected async Task<Boolean> InternalInsertManyAsync(IEnumerable<TEntity> entities,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertManyAsync(entities, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Same bracket around the base WithPk insert; its Boolean result is not inspected here.
    /// </summary>
    protected async Task<Boolean> InternalInsertWithPkAsync(TDataModel dataModel,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            // The cancellation token is passed on here as well as to the session start, so a
            // cancelled token can stop the call at either point.
            return await base.InternalInsertWithPkAsync(dataModel, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Entity form of the WithPk insert.
    /// </summary>
    protected async Task<Boolean> InternalInsertWithPkAsync(TEntity entity,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertWithPkAsync(entity, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Yields the base method's TDataModel or null once the session is closed.
    /// </summary>
    protected async Task<TDataModel?> InternalInsertGetDataModelWithPkAsync(TDataModel dataModel,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertGetDataModelWithPkAsync(dataModel, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Entity input, data model output, same bracket.
    /// </summary>
    protected async Task<TDataModel?> InternalInsertGetDataModelWithPkAsync(TEntity entity,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertGetDataModelWithPkAsync(entity, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Batch form: the session is opened once and the user set once for all items.
    /// </summary>
    protected async Task<Boolean> InternalInsertManyWithPkAsync(IEnumerable<TDataModel> dataModels,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertManyWithPkAsync(dataModels, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Entity batch form of the WithPk insert.
    /// </summary>
    protected async Task<Boolean> InternalInsertManyWithPkAsync(IEnumerable<TEntity> entities,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalInsertManyWithPkAsync(entities, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Updates take the same order of steps as inserts: open, set the user, await the base call,
    /// close.
    /// </summary>
    protected async Task<Boolean> InternalUpdateAsync(TDataModel dataModel,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalUpdateAsync(dataModel, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Entity form of the update.
    /// </summary>
    protected async Task<Boolean> InternalUpdateAsync(TEntity entity,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalUpdateAsync(entity, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Passes on the base update's returned data model, or null, unchanged.
    /// </summary>
    protected async Task<TDataModel?> InternalUpdateGetDataModelAsync(TDataModel dataModel,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalUpdateGetDataModelAsync(dataModel, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Entity input; the result is a TDataModel, as in the data model overload.
    /// </summary>
    protected async Task<TDataModel?> InternalUpdateGetDataModelAsync(TEntity entity,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalUpdateGetDataModelAsync(entity, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// One session and one user context for the whole set of updates.
    /// </summary>
    protected async Task<Boolean> InternalUpdateManyAsync(IEnumerable<TDataModel> dataModels,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            // The sequence goes to the base method exactly as given; an empty one is not
            // short-circuited here.
            return await base.InternalUpdateManyAsync(dataModels, cancellationToken);
        }
        finally
        {
            DB.CloseDbSession(session);
        }
    }

    /// <summary>
    /// Entity batch form; the same user applies to every update in the sequence.
    /// </summary>
    protected async Task<Boolean> InternalUpdateManyAsync(IEnumerable<TEntity> entities,
        UserId userId, CancellationToken cancellationToken = default)
    {
        var session = await DB.StartDbSessionAsync(cancellationToken);
        try
        {
            DB.SetSessionContext(Constants.SESSION_USER_ID, userId.UsrId);

            return await base.InternalUpdateManyAsync(entities, cancellationToken);
        }
        finally
        {
            // Runs whether the base update returned true or false, or threw.
            DB.CloseDbSession(session);
        }
    }

    #endregion
}
