/*
 * Adds delete, insert and update operations for one SQL table on top of the read-only repository
 * base. Each data-model overload maps its input to the entity form through Mapper and calls the
 * matching entity overload. That overload gets SQL text and parameters from TableMapper, passes
 * the text through RewriteSqlTableName and runs it on DB. Results come back as a success flag from
 * the affected row count, a mapped key, or a data model built from the returned record. Each batch
 * method wraps repeated single-row calls in one transaction and commits only if every item
 * succeeds.
 */
using GallaTor.Domain.DataModels;
using GallaTor.Domain.Entities;

namespace GallaTor.Data.Repositories;

/// <summary>
/// The data-model pair is the type callers of derived repositories work with, and the entity pair
/// is what TableMapper and DB consume. Mapper converts data models to entities, data-model keys to
/// entity keys, and entity keys back to data-model keys.
/// </summary>
public abstract class RootUpdatableRepository<TDataModel, TDataModelKey, TEntity, TEntityKey>
    : RootReadOnlyRepository<TDataModel, TDataModelKey, TEntity, TEntityKey>
    where TDataModel : class, ITypedDataModel<TDataModelKey, TDataModel>
    where TDataModelKey : class, IDataModelKey
    where TEntity : IEntity
    where TEntityKey : IEntityKey {
    /// <summary>
    /// Derived repositories supply only the services, database id and table name, because this
    /// constructor always passes updatableDbWorker as true to the base.
    /// </summary>
    protected RootUpdatableRepository(
        IRepositoryServicesAggregate services,
        DBId dbUid,
        string sqlTableName)
        : base(services: services, dbUid: dbUid, updatableDbWorker: true, sqlTableName: sqlTableName) {
    }

    // ---------- Delete ------------------------------------------------

    protected async Task<bool> InternalDeleteAsync(TDataModelKey id, CancellationToken cancellationToken = default) {
        // The key is translated before anything else, so the delete statement is always built from
        // the entity key, whichever overload the caller used.
        var key = Mapper.Map<TEntityKey>(id);
        return await InternalDeleteAsync(
            id: key,
            cancellationToken: cancellationToken);
    }

    protected async Task<bool> InternalDeleteAsync(TEntityKey id, CancellationToken cancellationToken = default) {
        // GetDelete returns both the SQL text and its parameter object, and the text is rewritten
        // for the table name just before execution, as every statement in this class is.
        var qi = TableMapper.GetDelete(id);
        var affected = await DB.ExecuteAsync(
            sql: RewriteSqlTableName(qi.SqlText),
            param: qi.QueryParameters,
            cancellationToken: cancellationToken);
        // A key that matches no row, such as one already deleted, yields 0 and so false, with no
        // exception. Any positive count, including more than one matched row, counts as success.
        return affected > 0;
    }

    protected async Task<bool> InternalDeleteManyAsync(IEnumerable<TDataModelKey> dataModelIds, CancellationToken cancellationToken = default) {
        // The id returned here is what CommitTransaction and RollbackTransaction take, and every
        // path out of this method ends in one of those calls.
        var trUid = BeginTransaction();
        try {
            // An empty sequence never enters the loop, so the transaction is committed and the
            // method returns true. The sequence is enumerated lazily inside the try, so an
            // exception thrown while producing ids also reaches the catch.
            foreach(var id in dataModelIds) {
                var ok = await InternalDeleteAsync(
                    id: id,
                    cancellationToken: cancellationToken);
                // The loop stops at the first id that deletes nothing. For example, with ids 1, 2
                // and 3 where 2 does not exist, 1 is deleted, 2 returns false, the rollback is
                // called and 3 is never attempted.
                if(!ok) {
                    RollbackTransaction(trUid);
                    return false;
                }
            }
            CommitTransaction(trUid);
            return true;
        } catch(Exception ex) {
            // Every exception is logged and turned into false rather than rethrown, including an
            // OperationCanceledException from the token, so callers cannot tell cancellation from
            // other failures.
            LogError(ex);
            RollbackTransaction(trUid);
            return false;
        }
    }

    /// <summary>
    /// Same flow as the data-model key overload, but each id goes straight to the entity delete
    /// with no mapping step.
    /// </summary>
    protected async Task<bool> InternalDeleteManyAsync(IEnumerable<TEntityKey> entityIds, CancellationToken cancellationToken = default) {
        var trUid = BeginTransaction();
        try {
            foreach(var id in entityIds) {
                var ok = await InternalDeleteAsync(
                    id: id,
                    cancellationToken: cancellationToken);
                if(!ok) {
                    RollbackTransaction(trUid);
                    return false;
                }
            }
            CommitTransaction(trUid);
            return true;
        } catch(Exception ex) {
            LogError(ex);
            RollbackTransaction(trUid);
            return false;
        }
    }

    // ---------- Insert (no PK populated) ------------------------------

    protected async Task<bool> InternalInsertAsync(TDataModel dataModel, CancellationToken cancellationToken = default) {
        var entity = Mapper.Map<TEntity>(dataModel);
        return await InternalInsertAsync(
            entity: entity,
            cancellationToken: cancellationToken);
    }

    protected async Task<bool> InternalInsertAsync(TEntity entity, CancellationToken cancellationToken = default) {
        // With SqlOutputMode.None the statement returns no values, so success is judged only by
        // the affected row count.
        var qi = TableMapper.GetInsert(entity, SqlOutputMode.None);
        var rows = await DB.ExecuteAsync(
            sql: RewriteSqlTableName(qi.SqlText),
            param: qi.QueryParameters,
            cancellationToken: cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// The data model is converted to an entity, and the key generated by the database comes back
    /// in data-model key form.
    /// </summary>
    protected async Task<TDataModelKey> InternalInsertGetKeyAsync(TDataModel dataModel, CancellationToken cancellationToken = default) {
        var entity = Mapper.Map<TEntity>(dataModel);
        return await InternalInsertGetKeyAsync(
            entity: entity,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// INSERT with INSERTED PK output, then translates the returned entity key
    /// to the data-model key through Mapper.
    /// </summary>
    protected async Task<TDataModelKey> InternalInsertGetKeyAsync(TEntity entity, CancellationToken cancellationToken = default) {
        var qi = TableMapper.GetInsert(entity, SqlOutputMode.PrimaryKey);
        var entityKey = await DB.QuerySingleAsync<TEntityKey>(
            sql: RewriteSqlTableName(qi.SqlText),
            param: qi.QueryParameters,
            cancellationToken: cancellationToken);
        // The database returns the key in entity form, and it is converted here so callers never
        // handle entity keys.
        return Mapper.Map<TDataModelKey>(entityKey);
    }

    /// <summary>
    /// The caller receives the stored row as built from the database's output, not the object it
    /// passed in.
    /// </summary>
    protected async Task<TDataModel> InternalInsertGetDataModelAsync(TDataModel dataModel, CancellationToken cancellationToken = default) {
        var entity = Mapper.Map<TEntity>(dataModel);
        return await InternalInsertGetDataModelAsync(
            entity: entity,
            cancellationToken: cancellationToken);
    }

    protected async Task<TDataModel> InternalInsertGetDataModelAsync(TEntity entity, CancellationToken cancellationToken = default) {
        // SqlOutputMode.Record asks the statement to return the inserted row, so values set by the
        // database become part of the result.
        var qi = TableMapper.GetInsert(entity, SqlOutputMode.Record);
        var fresh = await DB.QuerySingleAsync(
            sql: RewriteSqlTableName(qi.SqlText),
            param: qi.QueryParameters,
            cancellationToken: cancellationToken);
        // BuildDataModel turns the returned record into the data model type.
        return BuildDataModel(fresh);
    }

    /// <summary>
    /// Each data model is mapped and inserted as its own statement inside the shared transaction.
    /// An insert that reports zero rows rolls back the batch and returns false, just as a failed
    /// delete does.
    /// </summary>
    protected async Task<bool> InternalInsertManyAsync(IEnumerable<TDataModel> dataModels, CancellationToken cancellationToken = default) {
        var trUid = BeginTransaction();
        try {
            foreach(var dm in dataModels) {
                var ok = await InternalInsertAsync(
                    dataModel: dm,
                    cancellationToken: cancellationToken);
                if(!ok) {
                    RollbackTransaction(trUid);
                    return false;
                }
            }
            CommitTransaction(trUid);
            return true;
        } catch(Exception ex) {
            LogError(ex);
            RollbackTransaction(trUid);
            return false;
        }
    }

    protected async Task<bool> InternalInsertManyAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default) {
        var trUid = BeginTransaction();
        try {
            foreach(var e in entities) {
                var ok = await InternalInsertAsync(
                    entity: e,
                    cancellationToken: cancellationToken);
                if(!ok) {
                    RollbackTransaction(trUid);
                    return false;
                }
            }
            CommitTransaction(trUid);
            return true;
        } catch(Exception ex) {
            LogError(ex);
            RollbackTransaction(trUid);
            return false;
        }
    }

    // ---------- Insert (with PK populated) ----------------------------

    /// <inheritdoc cref="InternalInsertAsync(TDataModel, CancellationToken)" />
    protected async Task<bool> InternalInsertWithPkAsync(TDataModel dataModel, CancellationToken cancellationToken = default) {
        var entity = Mapper.Map<TEntity>(dataModel);
        return await InternalInsertWithPkAsync(
            entity: entity,
            cancellationToken: cancellationToken);
    }

    /// <inheritdoc cref="InternalInsertAsync(TEntity, CancellationToken)" />
    protected async Task<bool> InternalInsertWithPkAsync(TEntity entity, CancellationToken cancellationToken = default) {
        // GetInsertWithPk takes the key values from the entity itself instead of leaving them to
        // the database, and output mode None again limits the result to a row count.
        var qi = TableMapper.GetInsertWithPk(entity, SqlOutputMode.None);
        var rows = await DB.ExecuteAsync(
            sql: RewriteSqlTableName(qi.SqlText),
            param: qi.QueryParameters,
            cancellationToken: cancellationToken);
        return rows > 0;
    }

    /// <inheritdoc cref="InternalInsertGetDataModelAsync(TDataModel, CancellationToken)" />
    protected async Task<TDataModel> InternalInsertGetDataModelWithPkAsync(TDataModel dataModel, CancellationToken cancellationToken = default) {
        var entity = Mapper.Map<TEntity>(dataModel);
        return await InternalInsertGetDataModelWithPkAsync(
            entity: entity,
            cancellationToken: cancellationToken);
    }

    /// <inheritdoc cref="InternalInsertGetDataModelAsync(TEntity, CancellationToken)" />
    protected async Task<TDataModel> InternalInsertGetDataModelWithPkAsync(TEntity entity, CancellationToken cancellationToken = default) {
        // This combines the supplied-key insert with Record output, so the returned model reflects
        // the row exactly as stored.
        var qi = TableMapper.GetInsertWithPk(entity, SqlOutputMode.Record);
        var fresh = await DB.QuerySingleAsync(
            sql: RewriteSqlTableName(qi.SqlText),
            param: qi.QueryParameters,
            cancellationToken: cancellationToken);
        return BuildDataModel(fresh);
    }

    /// <inheritdoc cref="InternalInsertManyAsync(IEnumerable{TDataModel}, CancellationToken)" />
    protected async Task<bool> InternalInsertManyWithPkAsync(IEnumerable<TDataModel> dataModels, CancellationToken cancellationToken = default) {
        // Mirrors the batch insert, but each item goes through the supplied-key insert path. A key
        // collision that raises a database exception lands in the catch, which logs it and rolls
        // back.
        var trUid = BeginTransaction();
        try {
            foreach(var dm in dataModels) {
                var ok = await InternalInsertWithPkAsync(
                    dataModel: dm,
                    cancellationToken: cancellationToken);
                if(!ok) {
                    RollbackTransaction(trUid);
                    return false;
                }
            }
            CommitTransaction(trUid);
            return true;
        } catch(Exception ex) {
            LogError(ex);
            RollbackTransaction(trUid);
            return false;
        }
    }

    /// <inheritdoc cref="InternalInsertManyAsync(IEnumerable{TEntity}, CancellationToken)" />
    protected async Task<bool> InternalInsertManyWithPkAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default) {
        var trUid = BeginTransaction();
        try {
            foreach(var e in entities) {
                var ok = await InternalInsertWithPkAsync(
                    entity: e,
                    cancellationToken: cancellationToken);
                if(!ok) {
                    RollbackTransaction(trUid);
                    return false;
                }
            }
            CommitTransaction(trUid);
            return true;
        } catch(Exception ex) {
            LogError(ex);
            RollbackTransaction(trUid);
            return false;
        }
    }

    // ---------- Update ------------------------------------------------

    protected async Task<bool> InternalUpdateAsync(TDataModel dataModel, CancellationToken cancellationToken = default) {
        var entity = Mapper.Map<TEntity>(dataModel);
        return await InternalUpdateAsync(
            entity: entity,
            cancellationToken: cancellationToken);
    }

    protected async Task<bool> InternalUpdateAsync(TEntity entity, CancellationToken cancellationToken = default) {
        // An entity whose key matches no row updates nothing, giving 0 rows and so false.
        var qi = TableMapper.GetUpdate(entity, SqlOutputMode.None);
        var rows = await DB.ExecuteAsync(
            sql: RewriteSqlTableName(qi.SqlText),
            param: qi.QueryParameters,
            cancellationToken: cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// UPDATE .. OUTPUT INSERTED ..; returns the post-update data model or NULL if no row matched.
    /// </summary>
    protected async Task<TDataModel?> InternalUpdateGetDataModelAsync(TDataModel dataModel, CancellationToken cancellationToken = default) {
        // Unlike the other mappings in this class, the target type here is the nullable entity,
        // and the result is passed on as is to the entity overload.
        var entity = Mapper.Map<TEntity?>(dataModel);
        return await InternalUpdateGetDataModelAsync(
            entity: entity,
            cancellationToken: cancellationToken);
    }

    protected async Task<TDataModel?> InternalUpdateGetDataModelAsync(TEntity? entity, CancellationToken cancellationToken = default) {
        var qi = TableMapper.GetUpdate(entity, SqlOutputMode.Record);
        // With Record output and QuerySingleOrDefaultAsync, a missing row gives default(TEntity)
        // instead of an exception, and that value is what BuildDataModel receives.
        var fresh = await DB.QuerySingleOrDefaultAsync<TEntity>(
            sql: RewriteSqlTableName(qi.SqlText),
            param: qi.QueryParameters,
            cancellationToken: cancellationToken);
        return BuildDataModel(fresh);
    }

    /// <summary>
    /// A single item whose key matches no row aborts the whole batch. A list that includes one
    /// deleted record therefore rolls back and returns false, even if every other update succeeded.
    /// </summary>
    protected async Task<bool> InternalUpdateManyAsync(IEnumerable<TDataModel> dataModels, CancellationToken cancellationToken = default) {
        var trUid = BeginTransaction();
        try {
            foreach(var dm in dataModels) {
                var ok = await InternalUpdateAsync(
                    dataModel: dm,
                    cancellationToken: cancellationToken);
                if(!ok) {
                    RollbackTransaction(trUid);
                    return false;
                }
            }
            CommitTransaction(trUid);
            return true;
        } catch(Exception ex) {
            LogError(ex);
            RollbackTransaction(trUid);
            return false;
        }
    }

    /// <summary>
    /// Same flow as the data-model batch update, but each entity goes straight to the row-count
    /// update with no mapping step.
    /// </summary>
    protected async Task<bool> InternalUpdateManyAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default) {
        var trUid = BeginTransaction();
        try {
            foreach(var e in entities) {
                var ok = await InternalUpdateAsync(
                    entity: e,
                    cancellationToken: cancellationToken);
                if(!ok) {
                    RollbackTransaction(trUid);
                    return false;
                }
            }
            CommitTransaction(trUid);
            return true;
        } catch(Exception ex) {
            LogError(ex);
            RollbackTransaction(trUid);
            return false;
        }
    }
}
