// Stands in for SQL Server, which these machines lack: the storage is SQLite's, through Microsoft.Data.Sqlite.
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// A command whose T-SQL is translated to SQLite's: what the repositories write, the session context, and the
/// CREATE TABLE of the tests and of the example.
/// </summary>
public sealed partial class SqlServerStandInCommand : SqliteCommand
{
    /// <inheritdoc/>
    [AllowNull]
    public override string CommandText
    {
        get => base.CommandText;
        set => base.CommandText = value is null ? null : Translate(value);
    }

    /// <summary>
    /// Translates a T-SQL statement to SQLite.
    /// </summary>
    private static string Translate(string sql)
    {
        sql = SetSessionContext().Replace(sql, "SELECT SP_SET_SESSION_CONTEXT(@$1, @$2);");
        sql = UnicodeLiteral().Replace(sql, "'");
        sql = ConvertToInt().Replace(sql, "CONVERT_INT(");
        sql = Identity().Replace(sql, "INTEGER");
        sql = CurrentTimestamp().Replace(sql, "STRFTIME('%Y-%m-%d %H:%M:%f', 'now', 'localtime')");
        sql = TableName().Replace(sql, match =>
            $"{match.Groups["keyword"].Value} {(match.Groups["database"].Success ? match.Groups["database"].Value + "." : "")}\"{match.Groups["table"].Value}\"");

        var output = Output().Match(sql);
        if (output.Success)
        {
            var returning = output.Groups["columns"].Value.Replace("INSERTED.", "", StringComparison.OrdinalIgnoreCase);
            sql = (sql[..output.Index] + " " + sql[(output.Index + output.Length)..]).TrimEnd().TrimEnd(';') + " RETURNING " + returning + ";";
        }

        return sql;
    }

    [GeneratedRegex(@"^\s*EXEC\s+sp_set_session_context\s+@(\w+)\s*,\s*@(\w+)\s*;?\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex SetSessionContext();

    [GeneratedRegex(@"\bN'")]
    private static partial Regex UnicodeLiteral();

    [GeneratedRegex(@"\bCONVERT\(\s*int\s*,", RegexOptions.IgnoreCase)]
    private static partial Regex ConvertToInt();

    [GeneratedRegex(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase)]
    private static partial Regex Identity();

    [GeneratedRegex(@"\bCURRENT_TIMESTAMP\b", RegexOptions.IgnoreCase)]
    private static partial Regex CurrentTimestamp();

    [GeneratedRegex(@"\b(?<keyword>FROM|INTO|UPDATE|TABLE)\s+(?:\[(?<database>\w+)\]\.)?(?<table>\w+\.\w+)\b", RegexOptions.IgnoreCase)]
    private static partial Regex TableName();

    [GeneratedRegex(@"\s+OUTPUT\s+(?<columns>INSERTED\.(?:\*|\w+)(?:\s*,\s*INSERTED\.\w+)*)\s+(?=VALUES\b|WHERE\b)", RegexOptions.IgnoreCase)]
    private static partial Regex Output();
}
