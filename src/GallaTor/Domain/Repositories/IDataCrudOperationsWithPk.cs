namespace GallaTor.Domain.Repositories;

/// <summary>
/// Reads and writes data models that carry their own key.
/// </summary>
public interface IDataCrudOperationsWithPk<TDataModel, TDataModelKey> : IDataSelect<TDataModel, TDataModelKey>
{
    /// <summary>
    /// Deletes the row of the key; false when no row has it.
    /// </summary>
    Task<bool> DeleteAsync(TDataModelKey id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model with its key.
    /// </summary>
    Task<bool> InsertWithPkAsync(TDataModel dataModel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model with its key and returns the stored row.
    /// </summary>
    Task<TDataModel> InsertGetDataModelWithPkAsync(TDataModel dataModel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the row of the data model's key; false when no row has it.
    /// </summary>
    Task<bool> UpdateAsync(TDataModel dataModel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the row of the data model's key and returns the stored row, or null when no row has it.
    /// </summary>
    Task<TDataModel> UpdateGetDataModelAsync(TDataModel dataModel, CancellationToken cancellationToken = default);
}
