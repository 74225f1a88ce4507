namespace Dorvatix.CMS.AiAssistant.Helpers;

using System;
using System.Text.RegularExpressions;

/// <summary>
/// String helper methods
/// </summary>
public static class StringHelpers
{
    /// <summary>
    /// Lazy match stops at the first '&gt;', removing each tag separately instead of everything
    /// between the first and last tag.
    /// </summary>
    private static readonly Regex _tagRegex = new("<.*?>", RegexOptions.Compiled);
    private const string _errorPrefix = $"error: ";

    /// <summary>
    /// Remove html tags
    /// </summary>
    /// <param name="html">The html to sanitize</param>
    /// <returns>The sanitize html</returns>
    public static string RemoveHtmlTags(string html)
    {
        // Only tags are removed; entities like &amp; stay encoded.
        return _tagRegex.Replace(html, string.Empty);
    }

    /// <summary>
    /// Add error prefix if not exists
    /// </summary>
    /// <param name="str">The string</param>
    /// <returns>The string maybe with prefix</returns>
    public static string AddErrorPrefixIfNotExists(string str)
    {
        // The case-insensitive check means "Error: x" is left as is; a null str throws.
        if (!str.StartsWith(_errorPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return _errorPrefix + str;
        }

        return str;
    }
}
