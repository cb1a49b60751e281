namespace GallaTor.Data;

/// <summary>
/// The identity of a database by its name, the name of its connection string.
/// </summary>
/// <param name="Name">The name of the database.</param>
public sealed record DBId(string Name)
{
    /// <summary>
    /// Returns the name of the database.
    /// </summary>
    public string ToLitteralString()
    {
        return Name;
    }
}
