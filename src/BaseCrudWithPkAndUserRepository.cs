using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Domain.DataModels;
using GallaTor.Domain.Entities;
using GallaTor.Domain.Repositories;

namespace GallaTor.Data.Repositories;

/// <inheritdoc/>
public abstract class BaseCrudWithPkAndUserRepository<TDataModel,TDataModelKey,TEntity,TEntityKey> : 
    RootUpdatableWithUserRepository<TDataModel,TDataModelKey,TEntity,TEntityKey>, 
    IDataCrudOperationsWithPkAndUser<TDataModel,TDataModelKey>
    where TDataModel : class, ITypedDataModel<TDataModelKey,TDataModel>
    where TDataModelKey : class,IDataModelKey
    where TEntity : IEntity
    where TEntityKey : IEntityKey
{
    /// <inheritdoc/>
    protected BaseCrudWithPkAndUserRepository(IRepositoryServicesAggregate services, DBId dbUid, string sqlTableName) 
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
    public async Task<bool> InsertWithPkAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default) 
        => await InternalInsertWithPkAsync(dataModel, userId, cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModel> InsertGetDataModelWithPkAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default) 
        => await InternalInsertGetDataModelWithPkAsync(dataModel, userId, cancellationToken);

    /// <inheritdoc/>
    public async Task<bool> UpdateAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default) 
        => await InternalUpdateAsync(dataModel, userId, cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModel> UpdateGetDataModelAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default) 
        => await InternalUpdateGetDataModelAsync(dataModel, userId, cancellationToken);
}
