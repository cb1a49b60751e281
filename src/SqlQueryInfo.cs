/*
 * Holds SQL text passed through Flatten and an optional dynamic parameter object; construction
 * rejects null, empty or whitespace text with an ArgumentException.
 */
using System.Diagnostics.CodeAnalysis;
using GallaTor.Extensions;

namespace GallaTor.Data.Repositories;

public class SqlQueryInfo
{
    #region Constructor

    public SqlQueryInfo(String sqlText, dynamic? queryParameters = null)
    {
        if (String.IsNullOrWhiteSpace(sqlText))
            throw new ArgumentException("« sqlText » ne peut pas être vide ou avoir la valeur Null.",
                nameof(sqlText));

        SqlText = sqlText.Flatten();
        QueryParameters = queryParameters;
    }

    #endregion

    #region Public properties

    public String SqlText { get; init; }

    public dynamic? QueryParameters { get; init; }

    [MemberNotNullWhen(true, nameof(QueryParameters))]
    public Boolean HasQueryParameters => QueryParameters != null;

    /// <summary>
    /// Null parameters count as 0; otherwise they are cast to IDictionary&lt;String, Object?&gt;,
    /// so any other object type fails the cast.
    /// </summary>
    public int QueryParametersCount => HasQueryParameters == false ? 0 : ((IDictionary<String, Object?>)QueryParameters).Count;

    #endregion
}
