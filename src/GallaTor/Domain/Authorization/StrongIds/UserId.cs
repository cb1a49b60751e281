namespace GallaTor.Domain.Authorization.StrongIds;

/// <summary>
/// The identifier of a user.
/// </summary>
/// <param name="UsrId">The user's id, as stored in the tracking columns.</param>
public readonly record struct UserId(int UsrId);
