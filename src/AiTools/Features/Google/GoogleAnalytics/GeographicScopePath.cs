/*
 * Parses a path such as "country:France|city:Paris" into ordered pairs of location dimension and
 * value. Dimension names are matched without regard to case and stored in their canonical
 * spelling.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

internal static class GeographicScopePath
{
    public static bool TryParse(
        string? path,
        out IReadOnlyList<KeyValuePair<string, string>> segments)
    {
        List<KeyValuePair<string, string>> parsed = [];
        // The out value is set before any check, so on a false return it holds the pairs parsed up
        // to that point.
        segments = parsed;

        if (string.IsNullOrWhiteSpace(path))
        {
            // A blank path means no location filter and succeeds with zero segments.
            return true;
        }

        string[] rawSegments = path.Split('|', StringSplitOptions.RemoveEmptyEntries);
        foreach (string rawSegment in rawSegments)
        {
            int separator = rawSegment.IndexOf(':');
            // Rejects a segment with no colon (-1) or with an empty dimension name (0).
            if (separator < 1)
            {
                return false;
            }

            string? dimension = GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions
                .FirstOrDefault(value => string.Equals(
                    value,
                    rawSegment[..separator],
                    StringComparison.OrdinalIgnoreCase));

            // The path is split on '|' before decoding, so an encoded value such as "New%20York"
            // becomes "New York". An encoded bar survives inside the value.
            string value = Uri.UnescapeDataString(rawSegment[(separator + 1)..]);
            // Fails on an unknown dimension, a blank value, or a dimension given twice.
            if (dimension is null ||
                string.IsNullOrWhiteSpace(value) ||
                parsed.Any(segment => segment.Key == dimension))
            {
                return false;
            }

            parsed.Add(new KeyValuePair<string, string>(dimension, value));
        }

        return true;
    }
}
