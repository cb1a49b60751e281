// Stands in for SQL Server, which these machines lack: the storage is SQLite's, through Microsoft.Data.Sqlite.
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// A connection to the database <c>&lt;folder&gt;/&lt;name&gt;.db</c>. The other databases of the folder are attached
/// when it opens, and its session context lives until it closes.
/// </summary>
public sealed class SqlServerStandInConnection : SqliteConnection
{
    private readonly Dictionary<string, object?> _sessionContext = [];
    private string _connectionString = string.Empty;
    private string _folder = string.Empty;
    private string _database = string.Empty;

    /// <inheritdoc/>
    public SqlServerStandInConnection()
    {
        CreateFunction("SESSION_CONTEXT", (string key) => _sessionContext.GetValueOrDefault(key));
        CreateFunction("SP_SET_SESSION_CONTEXT", (string key, object? value) => _sessionContext[key] = value is DBNull ? null : value);
        CreateFunction("CONVERT_INT", (object? value) => value is null or DBNull ? null : (object)Convert.ToInt32(value, CultureInfo.InvariantCulture));
    }

    /// <inheritdoc/>
    [AllowNull]
    public override string ConnectionString
    {
        get => _connectionString;
        set
        {
            _connectionString = value ?? string.Empty;
            var settings = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            _folder = settings.TryGetValue("Data Source", out var folder) ? (string)folder : string.Empty;
            _database = settings.TryGetValue("Database", out var database) ? (string)database : string.Empty;
            base.ConnectionString = _connectionString.Length == 0
                ? _connectionString
                : new SqliteConnectionStringBuilder { DataSource = Path.Combine(_folder, _database + ".db"), Pooling = false }.ToString();
        }
    }

    /// <inheritdoc/>
    public override string Database => _database;

    /// <inheritdoc/>
    public override void Open()
    {
        base.Open();
        foreach (var file in Directory.EnumerateFiles(_folder, "*.db"))
        {
            var name = Path.GetFileNameWithoutExtension(file);
            if (name == _database)
            {
                continue;
            }

            using var attach = CreateCommand();
            attach.CommandText = $"ATTACH DATABASE @file AS \"{name}\";";
            attach.Parameters.AddWithValue("@file", file);
            attach.ExecuteNonQuery();
        }
    }

    /// <inheritdoc/>
    public override void Close()
    {
        base.Close();
        _sessionContext.Clear();
    }

    /// <summary>
    /// The command of ADO.NET's callers, Dapper among them, which translates their T-SQL. Like SQL Server's, it runs in
    /// the connection's transaction only when the caller gives it.
    /// </summary>
    protected override DbCommand CreateDbCommand()
    {
        return new SqlServerStandInCommand { Connection = this };
    }
}
