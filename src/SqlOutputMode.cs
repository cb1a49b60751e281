/*
 * Enumerates three output choices; None is value zero and so the default.
 */
namespace GallaTor.Data.Repositories;

public enum SqlOutputMode
{
    None,
    PrimaryKey,
    Record
}
