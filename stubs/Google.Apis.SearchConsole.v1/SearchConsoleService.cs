// Stand-in for SearchConsoleService from Google.Apis.SearchConsole.v1 (the Search Console API client
// library, not served here), on the real Google.Apis BaseClientService. Google's servers are a
// stand-in too: Sites.List and Searchanalytics.Query answer from the local data file
// (Google.StandIn.GoogleStandInData) instead of over HTTP. A credential whose access token is
// "expired" is answered with a 401 GoogleApiException, a site not in the file with a 403.
using System.Globalization;
using System.Net;
using Google.Apis.SearchConsole.v1.Data;
using Google.Apis.Services;
using Google.StandIn;

namespace Google.Apis.SearchConsole.v1;

public class SearchConsoleService : BaseClientService
{
    public SearchConsoleService(Initializer initializer) : base(initializer)
    {
        Sites = new SitesResource(this);
        Searchanalytics = new SearchanalyticsResource(this);
    }

    public override IList<string> Features => Array.Empty<string>();
    public override string Name => "searchconsole";
    public override string BaseUri => "https://searchconsole.googleapis.com/";
    public override string BasePath => "";

    public virtual SitesResource Sites { get; }
    public virtual SearchanalyticsResource Searchanalytics { get; }

    public static class Scope
    {
        /// <summary>
        /// Only the read-only scope is defined here, while the library's Scope class also has the
        /// full Webmasters scope.
        /// </summary>
        public const string WebmastersReadonly = "https://www.googleapis.com/auth/webmasters.readonly";
    }

    internal async Task<SearchConsoleData> SignInAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!await GoogleSignIn.IsAcceptedAsync(HttpClientInitializer, cancellationToken))
        {
            throw new GoogleApiException(Name, "Request had invalid authentication credentials. Expected OAuth 2 access token, login cookie or other valid authentication credential.")
            {
                HttpStatusCode = HttpStatusCode.Unauthorized,
            };
        }

        return GoogleStandInData.Load().SearchConsole;
    }
}

public class SitesResource
{
    private readonly SearchConsoleService _service;

    public SitesResource(SearchConsoleService service) => _service = service;

    public virtual ListRequest List() => new(_service);

    /// <summary>
    /// This request, like QueryRequest, is a plain class rather than the library's
    /// ClientServiceRequest, so it offers only ExecuteAsync, with no synchronous Execute and no
    /// standard parameters such as Fields or QuotaUser.
    /// </summary>
    public class ListRequest
    {
        private readonly SearchConsoleService _service;

        public ListRequest(SearchConsoleService service) => _service = service;

        public async Task<SitesListResponse> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            var data = await _service.SignInAsync(cancellationToken);
            return new SitesListResponse
            {
                SiteEntry = data.Sites.Count == 0
                    ? null
                    : data.Sites.Select(site => new WmxSite { SiteUrl = site.SiteUrl, PermissionLevel = site.PermissionLevel }).ToList(),
            };
        }
    }
}

public class SearchanalyticsResource
{
    private readonly SearchConsoleService _service;

    public SearchanalyticsResource(SearchConsoleService service) => _service = service;

    public virtual QueryRequest Query(SearchAnalyticsQueryRequest body, string siteUrl) => new(_service, body, siteUrl);

    /// <summary>
    /// Rows of the data file for the site (rows with no siteUrl column belong to every site), within
    /// the dates, grouped by the requested dimensions: clicks and impressions summed, CTR their
    /// ratio, position the impression-weighted mean; ordered by clicks, then paged by StartRow and
    /// RowLimit. Data of the last 3 days is not final: "final" leaves it out, "all" and "hourly_all"
    /// include it and name the first incomplete date (and hour).
    /// </summary>
    public class QueryRequest
    {
        private const int FinalDataLagDays = 3;
        private static readonly HashSet<string> KnownDimensions = new(StringComparer.Ordinal) { "date", "query", "page", "country", "device", "searchAppearance", "hour" };

        private readonly SearchConsoleService _service;
        private readonly SearchAnalyticsQueryRequest _body;
        private readonly string _siteUrl;

        public QueryRequest(SearchConsoleService service, SearchAnalyticsQueryRequest body, string siteUrl)
        {
            _service = service;
            _body = body;
            _siteUrl = siteUrl;
        }

        public async Task<SearchAnalyticsQueryResponse> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            var data = await _service.SignInAsync(cancellationToken);
            if (!data.Sites.Any(site => site.SiteUrl == _siteUrl))
            {
                throw Error(HttpStatusCode.Forbidden, $"User does not have sufficient permission for site '{_siteUrl}'.");
            }

            var start = ParseDate(_body.StartDate, "startDate");
            var end = ParseDate(_body.EndDate, "endDate");
            // This stub reads only the dates, dimensions, paging and dataState of the body. Any
            // dimension filter groups, search type or aggregation type in the body are ignored
            // here, while the live API filters and aggregates by them.
            var dimensions = _body.Dimensions?.ToList() ?? new List<string>();
            if (dimensions.FirstOrDefault(d => !KnownDimensions.Contains(d)) is { } unknown)
            {
                throw Error(HttpStatusCode.BadRequest, $"Unknown dimension '{unknown}'.");
            }

            var rowLimit = _body.RowLimit ?? 1000;
            if (rowLimit is < 1 or > 25000 || _body.StartRow < 0)
            {
                throw Error(HttpStatusCode.BadRequest, "rowLimit must be 1 to 25000 and startRow not negative.");
            }

            // Today is taken as the UTC date here, while the live API counts report dates in
            // Pacific Time, so the two can differ by one day around midnight.
            var today = DateOnly.FromDateTime(DateTime.UtcNow);
            var dataState = _body.DataState ?? "final";
            if (dataState is not ("final" or "all" or "hourly_all"))
            {
                throw Error(HttpStatusCode.BadRequest, $"Invalid dataState '{dataState}'.");
            }

            var firstIncomplete = today.AddDays(-FinalDataLagDays + 1);
            var lastDate = dataState == "final" ? firstIncomplete.AddDays(-1) : today;

            var rows = data.DataRows
                .Where(row => !row.Dimensions.TryGetValue("siteUrl", out var site) || site == _siteUrl)
                .Select(row => (Row: row, Date: row.Date(today)))
                .Where(x => x.Date >= start && x.Date <= end && x.Date <= lastDate)
                .GroupBy(x => string.Join('\u001f', dimensions.Select(d => Key(x.Row, x.Date, d))), StringComparer.Ordinal)
                .Select(g =>
                {
                    var clicks = g.Sum(x => x.Row.Metrics.GetValueOrDefault("clicks"));
                    var impressions = g.Sum(x => x.Row.Metrics.GetValueOrDefault("impressions"));
                    var weightedPosition = g.Sum(x => x.Row.Metrics.GetValueOrDefault("position") * x.Row.Metrics.GetValueOrDefault("impressions"));
                    var first = g.First();
                    return new ApiDataRow
                    {
                        Keys = dimensions.Select(d => Key(first.Row, first.Date, d)).ToList(),
                        Clicks = clicks,
                        Impressions = impressions,
                        Ctr = impressions == 0 ? 0 : clicks / impressions,
                        Position = impressions == 0 ? 0 : weightedPosition / impressions,
                    };
                })
                .Where(row => row.Impressions > 0)
                .OrderByDescending(row => row.Clicks)
                .ThenByDescending(row => row.Impressions)
                .ThenBy(row => string.Join('\u001f', row.Keys), StringComparer.Ordinal)
                .Skip(_body.StartRow ?? 0)
                .Take(rowLimit)
                .ToList();

            var incomplete = dataState != "final" && end >= firstIncomplete;
            return new SearchAnalyticsQueryResponse
            {
                Rows = rows.Count == 0 ? null : rows,
                ResponseAggregationType = dimensions.Contains("page") ? "byPage" : "byProperty",
                Metadata = incomplete
                    ? new Metadata
                    {
                        FirstIncompleteDate = firstIncomplete.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        FirstIncompleteHour = dataState == "hourly_all"
                            ? new DateTimeOffset(DateTime.UtcNow.Date.AddHours(DateTime.UtcNow.Hour), TimeSpan.Zero).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture)
                            : null,
                    }
                    : null,
            };
        }

        private string Key(DataRow row, DateOnly date, string dimension) => dimension switch
        {
            "date" => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "page" => PageUrl(row.Dimensions.GetValueOrDefault("page", "/")),
            _ => row.Dimensions.GetValueOrDefault(dimension, ""),
        };

        /// <summary>A page given as a path in the data file is a URL on the queried site.</summary>
        private string PageUrl(string page)
        {
            if (!page.StartsWith('/'))
            {
                return page;
            }

            var origin = _siteUrl.StartsWith("sc-domain:", StringComparison.Ordinal)
                ? "https://" + _siteUrl["sc-domain:".Length..]
                : _siteUrl.TrimEnd('/');
            return origin + page;
        }

        private DateOnly ParseDate(string value, string field) =>
            DateOnly.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date
                : throw Error(HttpStatusCode.BadRequest, $"Invalid {field} '{value}': expected yyyy-MM-dd.");

        private GoogleApiException Error(HttpStatusCode status, string message) =>
            new(_service.Name, message) { HttpStatusCode = status };
    }
}
