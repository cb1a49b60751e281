using GallaTor.Domain.DataModels;
using GallaTor.Domain.Entities;
using GallaTor.Domain.Repositories;

namespace GallaTor.Data.Repositories;

/// <inheritdoc/>
public abstract class BaseSelectOnlyRepository<TDataModel, TDataModelKey, TEntity, TEntityKey> : 
    RootReadOnlyRepository<TDataModel, TDataModelKey, TEntity, TEntityKey>, 
    IDataSelect<TDataModel, TDataModelKey>
    where TDataModel : class, ITypedDataModel<TDataModelKey,TDataModel>
    where TDataModelKey : class,IDataModelKey
    where TEntity : IEntity
    where TEntityKey : IEntityKey
{
    /// <inheritdoc/>
    protected BaseSelectOnlyRepository(IRepositoryServicesAggregate services, DBId dbUid, string sqlTableName) 
        : base(services, dbUid, false, sqlTableName)
    {}

    //------------------------------------------

    /// <inheritdoc/>
    public async Task<IReadOnlyCollection<TDataModel>> GetAllAsync(CancellationToken cancellationToken = default) 
        => await InternalGetAllAsync(cancellationToken);

    /// <inheritdoc/>
    public async Task<TDataModel> GetByIdAsync(TDataModelKey id, CancellationToken cancellationToken = default)
        => await InternalGetByIdAsync(id, cancellationToken);
}
