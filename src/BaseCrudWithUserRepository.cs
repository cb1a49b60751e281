using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Domain.DataModels;
using GallaTor.Domain.Entities;
using GallaTor.Domain.Repositories;

namespace GallaTor.Data.Repositories;

/// <inheritdoc/>
public abstract class BaseCrudWithUserRepository<TDataModel,TDataModelKey,TEntity,TEntityKey> : 
    RootUpdatableWithUserRepository<TDataModel,TDataModelKey,TEntity,TEntityKey>, 
    IDataCrudOperationsWithUser<TDataModel,TDataModelKey>
    where TDataModel : class, ITypedDataModel<TDataModelKey,TDataModel>
    where TDataModelKey : class,IDataModelKey
    where TEntity : IEntity
    where TEntityKey : IEntityKey
{
    /// <inheritdoc/>
    protected BaseCrudWithUserRepository(IRepositoryServicesAggregate services, DBId dbUid, string sqlTableName) 
        : base(services, dbUid, sqlTableName)
    {}

    //------------------------------------------

    /// <inheritdoc/>
    public async Task<bool> DeleteAsync(TDataModelKey id, CancellationToken cancellationToken = default) 
        => await InternalDeleteAsync(id, cancellationToken);

    /// <inheritdoc/>
    public async Task<IReadOnlyCollection<TDataModel>> GetAllAsync(CancellationToken cancellationToken = default) 
        => await InternalGetAllAsync(cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModel> GetByIdAsync(TDataModelKey id, CancellationToken cancellationToken = default) 
        => await InternalGetByIdAsync(id, cancellationToken);
 

    /// <inheritdoc/>
    public async Task<bool> InsertAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default) 
        => await InternalInsertAsync(dataModel, userId, cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModel> InsertGetDataModelAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default) 
        => await InternalInsertGetDataModelAsync(dataModel, userId, cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModelKey> InsertGetKeyAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default) 
        => await InternalInsertGetKeyAsync(dataModel, userId, cancellationToken);

    /// <inheritdoc/>
    public async Task<bool> UpdateAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default) 
        => await InternalUpdateAsync(dataModel, userId, cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModel> UpdateGetDataModelAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default) 
        => await InternalUpdateGetDataModelAsync(dataModel, userId, cancellationToken);
}
