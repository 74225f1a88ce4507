/*
 * Turns free text into a lowercase URL slug so a keyword can be compared with address path
 * segments. The input is URL-decoded, lowercased and passed through a small transliteration map.
 * Then runs of whitespace or underscores become one hyphen, anything outside a-z, 0-9 and hyphen
 * is dropped, repeated hyphens collapse and edge hyphens are trimmed.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Urls;

internal static partial class UrlNormalizer
{
	private static readonly Regex _whitespaceRegex = CreateWhitespaceRegex();
	private static readonly Regex _invalidCharsRegex = CreateInvalidCharsRegex();
	private static readonly Regex _multiHyphenRegex = CreateMultiHyphenRegex();

	private static readonly Dictionary<char, string> _charMap = new()
	{
		['ß'] = "ss", ['ø'] = "o", ['đ'] = "d", ['ð'] = "d",
		['þ'] = "th", ['ł'] = "l", ['æ'] = "ae", ['œ'] = "oe",
		['ç'] = "c", ['ñ'] = "n"
	};

	public static string ToUrl(string input, int? maxLength = null)
	{
		if (string.IsNullOrWhiteSpace(input))
		{
			return string.Empty;
		}

		// Decoding comes first, so "%20" and "+" are treated as spaces and later become hyphens.
		input = HttpUtility.UrlDecode(input);
		input = input.ToLowerInvariant();

		var sb = new StringBuilder(input.Length);

		foreach (var c in input)
		{
			if (_charMap.TryGetValue(c, out var replacement))
			{
				sb.Append(replacement);
			}
			else
			{
				sb.Append(c);
			}
		}

		var result = sb.ToString();
		// Hyphens are made before invalid characters are removed. So "Smørrebrød & Øl_tips" maps
		// to "smorrebrod & ol_tips", then "smorrebrod-&-ol-tips", then "smorrebrod--ol-tips", then
		// "smorrebrod-ol-tips".
		result = _whitespaceRegex.Replace(result, "-");
		result = _invalidCharsRegex.Replace(result, string.Empty);
		result = _multiHyphenRegex.Replace(result, "-");
		result = result.Trim('-');

		// Optional truncation
		if (maxLength.HasValue && result.Length > maxLength.Value)
		{
			// Trimming again after the cut stops a slug from ending in a hyphen: "red-shoes" with
			// maxLength 4 gives "red-" and then "red".
			result = result.Substring(0, maxLength.Value).Trim('-');
		}

		return result;
	}

	[GeneratedRegex(@"[\s_]+", RegexOptions.Compiled)]
	private static partial Regex CreateWhitespaceRegex();

	[GeneratedRegex(@"[^a-z0-9\-]", RegexOptions.Compiled)]
	private static partial Regex CreateInvalidCharsRegex();

	[GeneratedRegex("-+", RegexOptions.Compiled)]
	private static partial Regex CreateMultiHyphenRegex();
}
