// Stand-in for the data classes of Google.Apis.SearchConsole.v1 (namespace .Data; the Search Console
// API client library, not served here): the fields the add-on sets and reads.
namespace Google.Apis.SearchConsole.v1.Data;

public class SearchAnalyticsQueryRequest
{
    public string StartDate { get; set; } = "";
    public string EndDate { get; set; } = "";
    /// <summary>date, query, page, country, device.</summary>
    public IList<string>? Dimensions { get; set; }
    public int? RowLimit { get; set; }
    public int? StartRow { get; set; }
    /// <summary>"final" (default), "all" or "hourly_all".</summary>
    public string? DataState { get; set; }
}

public class SearchAnalyticsQueryResponse
{
    /// <summary>Null when no row matches, as the real API leaves the field out.</summary>
    public IList<ApiDataRow>? Rows { get; set; }
    public string ResponseAggregationType { get; set; } = "";
    public Metadata? Metadata { get; set; }
}

public class Metadata
{
    public string? FirstIncompleteDate { get; set; }
    public string? FirstIncompleteHour { get; set; }
}

public class ApiDataRow
{
    public IList<string> Keys { get; set; } = new List<string>();
    public double? Clicks { get; set; }
    public double? Impressions { get; set; }
    public double? Ctr { get; set; }
    public double? Position { get; set; }
}

public class SitesListResponse
{
    /// <summary>Null when the user has no sites, as the real API leaves the field out.</summary>
    public IList<WmxSite>? SiteEntry { get; set; }
}

public class WmxSite
{
    public string SiteUrl { get; set; } = "";
    public string PermissionLevel { get; set; } = "";
}
