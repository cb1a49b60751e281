namespace GallaTor.Domain.Repositories;

/// <summary>
/// Reads data models.
/// </summary>
public interface IDataSelect<TDataModel, TDataModelKey> : IRepository
{
    /// <summary>
    /// Returns every data model of the table.
    /// </summary>
    Task<IReadOnlyCollection<TDataModel>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the data model of the key, or null when no row has it.
    /// </summary>
    Task<TDataModel> GetByIdAsync(TDataModelKey id, CancellationToken cancellationToken = default);
}
