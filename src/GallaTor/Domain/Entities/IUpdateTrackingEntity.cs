namespace GallaTor.Domain.Entities;

/// <summary>
/// An entity whose writes are stamped with the user and the time, from the session of the connection.
/// </summary>
public interface IUpdateTrackingEntity : IEntity
{
    /// <summary>
    /// The user who created the row.
    /// </summary>
    int UCre { get; set; }

    /// <summary>
    /// When the row was created.
    /// </summary>
    DateTime DCre { get; set; }

    /// <summary>
    /// The user who last updated the row.
    /// </summary>
    int UMaj { get; set; }

    /// <summary>
    /// When the row was last updated.
    /// </summary>
    DateTime DMaj { get; set; }
}
