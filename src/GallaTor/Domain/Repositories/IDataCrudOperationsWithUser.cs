using GallaTor.Domain.Authorization.StrongIds;

namespace GallaTor.Domain.Repositories;

/// <summary>
/// Reads and writes data models whose key the database makes, each write attributed to a user.
/// </summary>
public interface IDataCrudOperationsWithUser<TDataModel, TDataModelKey> : IDataSelect<TDataModel, TDataModelKey>
{
    /// <summary>
    /// Deletes the row of the key; false when no row has it.
    /// </summary>
    Task<bool> DeleteAsync(TDataModelKey id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model as the user.
    /// </summary>
    Task<bool> InsertAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model as the user and returns the stored row.
    /// </summary>
    Task<TDataModel> InsertGetDataModelAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the data model as the user and returns its new key.
    /// </summary>
    Task<TDataModelKey> InsertGetKeyAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the row of the data model's key as the user; false when no row has it.
    /// </summary>
    Task<bool> UpdateAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the row of the data model's key as the user and returns the stored row, or null when no row has it.
    /// </summary>
    Task<TDataModel> UpdateGetDataModelAsync(TDataModel dataModel, UserId userId, CancellationToken cancellationToken = default);
}
