/*
 * Describes a read query against one customer and the rows it returns, which are deserialized with
 * web-style options that also accept numbers sent as strings. Each row exposes every resource a
 * query might select, and each defaults to an empty object, so unselected parts read as zeros and
 * empty strings rather than null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

internal sealed class GoogleAdsReadQuery
{
    public string CustomerId { get; init; } = "";
    public string Query { get; init; } = "";
}

internal static class GoogleAdsReadJson
{
    /// <summary>
    /// Web defaults give camelCase, case-insensitive property names, and reading numbers from
    /// strings lets quoted values such as "12345" fill long properties.
    /// </summary>
    internal static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Turns an enum name into PascalCase, e.g. SEARCH_PARTNERS gives SearchPartners and ENABLED
    /// gives Enabled; doubled or edge underscores leave empty parts that add nothing.
    /// </summary>
    internal static string EnumDisplayName(string value)
        => value.Contains('_')
            ? string.Concat(value.Split('_').Select(TitleCase))
            : TitleCase(value);

    /// <summary>
    /// Upper-cases the first character with the invariant culture and lower-cases the rest, and
    /// returns an empty string unchanged.
    /// </summary>
    private static string TitleCase(string value)
        => value.Length == 0 ? value : char.ToUpperInvariant(value[0]) + value[1..].ToLowerInvariant();
}

internal sealed class GoogleAdsReadRow
{
    public GoogleAdsCustomerData Customer { get; init; } = new();
    public GoogleAdsCustomerData CustomerClient { get; init; } = new();
    public GoogleAdsSegmentsData Segments { get; init; } = new();
    public GoogleAdsMetricsData Metrics { get; init; } = new();
    public GoogleAdsCriterionData AdGroupCriterion { get; init; } = new();
    public GoogleAdsLanguageData LanguageConstant { get; init; } = new();
}

internal sealed class GoogleAdsCustomerData
{
    public long Id { get; init; }
    public string DescriptiveName { get; init; } = "";
    public bool Manager { get; init; }
    public string Status { get; init; } = "UNKNOWN";
    public string CurrencyCode { get; init; } = "";
}

internal sealed class GoogleAdsSegmentsData
{
    /// <summary>
    /// The date arrives as text and is left unparsed here.
    /// </summary>
    public string Date { get; init; } = "";
}

internal sealed class GoogleAdsMetricsData
{
    public long Clicks { get; init; }
    public long CostMicros { get; init; }
    public long? HistoricalQualityScore { get; init; }
}

internal sealed class GoogleAdsCriterionData
{
    public string ResourceName { get; init; } = "";
}

internal sealed class GoogleAdsLanguageData
{
    public string ResourceName { get; init; } = "";
    public long Id { get; init; }
    public string Code { get; init; } = "";
    public string Name { get; init; } = "";
    public bool Targetable { get; init; }
}
