using GallaTor.Domain.DataModels;
using GallaTor.Domain.Entities;
using GallaTor.Domain.Repositories;

namespace GallaTor.Data.Repositories;

/// <inheritdoc/>
public abstract class BaseCrudRepository<TDataModel,TDataModelKey,TEntity,TEntityKey> : 
    RootUpdatableRepository<TDataModel,TDataModelKey,TEntity,TEntityKey>, 
    IDataCrudOperations<TDataModel,TDataModelKey>
    where TDataModel : class, ITypedDataModel<TDataModelKey,TDataModel>
    where TDataModelKey : class,IDataModelKey
    where TEntity : IEntity
    where TEntityKey : IEntityKey
{
    /// <inheritdoc/>
    protected BaseCrudRepository(IRepositoryServicesAggregate services, DBId dbUid, string sqlTableName) 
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
    public async Task<bool> InsertAsync(TDataModel dataModel, CancellationToken cancellationToken = default) 
        => await InternalInsertAsync(dataModel, cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModel> InsertGetDataModelAsync(TDataModel dataModel, CancellationToken cancellationToken = default) 
        => await InternalInsertGetDataModelAsync(dataModel, cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModelKey> InsertGetKeyAsync(TDataModel dataModel, CancellationToken cancellationToken = default) 
        => await InternalInsertGetKeyAsync(dataModel, cancellationToken);

    /// <inheritdoc/>
    public async Task<bool> UpdateAsync(TDataModel dataModel, CancellationToken cancellationToken = default) 
        => await InternalUpdateAsync(dataModel, cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModel> UpdateGetDataModelAsync(TDataModel dataModel, CancellationToken cancellationToken = default) 
        => await InternalUpdateGetDataModelAsync(dataModel, cancellationToken);
}
