using GallaTor.Domain.Authorization.StrongIds;

namespace GallaTor.Domain.Repositories;

/// <summary>
/// Reads and writes data models that carry their own key, each write attributed to a user.
/// </summary>
public interface IDataCrudOperationsWithPkAndUser<TDataModel, TDataModelKey> : IDataSelect<TDataModel, TDataModelKey>
{
    /// <summary>
    /// Deletes the row of the key; false when no row has it.
    /// </summary>
    Task<bool> DeleteAsync(TDataModelKey id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model with its key as the user.
    /// </summary>
    Task<bool> InsertWithPkAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model with its key as the user and returns the stored row.
    /// </summary>
    Task<TDataModel> InsertGetDataModelWithPkAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the row of the data model's key as the user; false when no row has it.
    /// </summary>
    Task<bool> UpdateAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the row of the data model's key as the user and returns the stored row, or null when no row has it.
    /// </summary>
    Task<TDataModel> UpdateGetDataModelAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default);
}
