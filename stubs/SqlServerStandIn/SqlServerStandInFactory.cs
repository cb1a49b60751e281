// Stands in for SQL Server, which these machines lack: the storage is SQLite's, through Microsoft.Data.Sqlite.
using System.Data.Common;

namespace SqlServerStandIn;

/// <summary>
/// The provider factory that a caller registers in place of SQL Server's. Its connection string is
/// <c>Data Source=&lt;folder&gt;;Database=&lt;name&gt;</c>.
/// </summary>
public sealed class SqlServerStandInFactory : DbProviderFactory
{
    /// <summary>
    /// The factory.
    /// </summary>
    public static readonly SqlServerStandInFactory Instance = new();

    /// <inheritdoc/>
    public override DbConnection CreateConnection()
    {
        return new SqlServerStandInConnection();
    }
}
