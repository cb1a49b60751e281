namespace GallaTor.Domain.Repositories;

/// <summary>
/// Reads and writes data models whose key the database makes.
/// </summary>
public interface IDataCrudOperations<TDataModel, TDataModelKey> : IDataSelect<TDataModel, TDataModelKey>
{
    /// <summary>
    /// Deletes the row of the key; false when no row has it.
    /// </summary>
    Task<bool> DeleteAsync(TDataModelKey id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model.
    /// </summary>
    Task<bool> InsertAsync(TDataModel dataModel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model and returns the stored row.
    /// </summary>
    Task<TDataModel> InsertGetDataModelAsync(TDataModel dataModel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model and returns its new key.
    /// </summary>
    Task<TDataModelKey> InsertGetKeyAsync(TDataModel dataModel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the row of the data model's key; false when no row has it.
    /// </summary>
    Task<bool> UpdateAsync(TDataModel dataModel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the row of the data model's key and returns the stored row, or null when no row has it.
    /// </summary>
    Task<TDataModel> UpdateGetDataModelAsync(TDataModel dataModel, CancellationToken cancellationToken = default);
}
