/*
 * Defines the session variable name under which the user ID is kept.
 */
namespace GallaTor.Data.Repositories;

internal static class Constants
{
    #region Session Variables

    public const string SESSION_USER_ID = "UserID";

    #endregion
}
