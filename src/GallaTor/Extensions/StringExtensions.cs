using System.Globalization;
using System.Text.RegularExpressions;

namespace GallaTor.Extensions;

/// <summary>
/// Extensions of <see cref="string"/>.
/// </summary>
public static partial class StringExtensions
{
    /// <summary>
    /// Puts the text on one line: each run of white space and line breaks becomes one space, and the result is trimmed.
    /// </summary>
    /// <param name="text">The text to flatten.</param>
    /// <returns>The flattened text.</returns>
    public static string Flatten(this string text)
    {
        return WhiteSpaceRun().Replace(text, " ").Trim();
    }

    /// <summary>
    /// Formats the text with the invariant culture.
    /// </summary>
    /// <param name="format">The composite format.</param>
    /// <param name="args">The values to format.</param>
    /// <returns>The formatted text.</returns>
    public static string ToFormatInvariant(this string format, params object?[] args)
    {
        return string.Format(CultureInfo.InvariantCulture, format, args);
    }

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhiteSpaceRun();
}
