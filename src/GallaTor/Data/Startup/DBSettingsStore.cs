using Microsoft.Extensions.Configuration;

namespace GallaTor.Data.Startup;

/// <summary>
/// Gives the connection string of a database from the application's configuration (<c>ConnectionStrings:&lt;name&gt;</c>).
/// </summary>
public sealed class DBSettingsStore
{
    private readonly IConfiguration _configuration;

    /// <inheritdoc/>
    public DBSettingsStore(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// Returns the connection string of the database, or null when it has none.
    /// </summary>
    public string? GetConnectionString(DBId dbId)
    {
        return _configuration.GetConnectionString(dbId.ToLitteralString());
    }
}
