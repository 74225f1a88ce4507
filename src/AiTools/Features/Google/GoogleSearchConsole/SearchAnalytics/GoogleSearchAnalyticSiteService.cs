/*
 * Fetches page and search-phrase metrics for a site mapping over a date range, either as one row
 * per day or as totals for the range. Both public methods call GetMetricsAsync. It picks the
 * dimension set, then calls the analytics service again and again, moving StartRow forward by the
 * number of rows each response held, until a response comes back short. Rows whose page is empty
 * or not on the application's own domain are dropped, and the rest become
 * SitePageKeywordAnalyticModel rows.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Google.Apis.SearchConsole.v1.Data;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

internal class GoogleSearchAnalyticSiteService : IGoogleSearchAnalyticSiteService
{
    private readonly IGoogleSearchAnalyticService _googleSearchAnalyticService;

    public GoogleSearchAnalyticSiteService(IGoogleSearchAnalyticService googleSearchAnalyticService) =>
        _googleSearchAnalyticService = googleSearchAnalyticService;

    public Task<Result<List<SitePageKeywordAnalyticModel>>> GetPageKeywordsMetricsAsync(SiteMapping siteMapping,
        UnifiedApplication application, DateTime startDate, DateTime endDate, bool isPeriodic, CancellationToken cancellationToken = default) =>
        GetMetricsAsync(siteMapping, application, startDate, endDate, isPeriodic, true, cancellationToken);

    public Task<Result<List<SitePageKeywordAnalyticModel>>> GetPagesMetricsAsync(SiteMapping siteMapping,
        UnifiedApplication application, DateTime startDate, DateTime endDate, bool isPeriodic, CancellationToken cancellationToken = default) =>
        GetMetricsAsync(siteMapping, application, startDate, endDate, isPeriodic, false, cancellationToken);

    /// <summary>
    /// isPeriodic asks for totals over the range instead of one row per day, and forPageKeyword
    /// adds the query dimension. A failed call at any point ends the whole fetch, and the rows
    /// already collected are discarded.
    /// </summary>
    private async Task<Result<List<SitePageKeywordAnalyticModel>>> GetMetricsAsync(SiteMapping siteMapping,
        UnifiedApplication application, DateTime startDate, DateTime endDate, bool isPeriodic, bool forPageKeyword,
        CancellationToken cancellationToken = default)
    {
        var googleInput = new GetSearchAnalyticsInput
        {
            UserId = siteMapping.GscCmsUserId,
            SiteUrl = siteMapping.GscUrl,
            Email = siteMapping.GscEmail,
            StartDate = startDate,
            EndDate = endDate,
            StartRow = 0
        };

        if (isPeriodic)
        {
            if (forPageKeyword)
                googleInput.SetDimensionsForPageKeyword();
            else
                googleInput.SetDimensionsForPage();
        }
        else
        {
            if (forPageKeyword)
                googleInput.SetDimensionsForPageKeywordByDate();
            else
                googleInput.SetDimensionsForPageByDate();
        }

        var hasMoreRows = true;
        var rows = new List<SitePageKeywordAnalyticModel>();
        // Indexes are looked up by name because row.Keys follows the order of the dimensions set
        // above; a dimension that was not set gives null.
        var dateIndex = googleInput.GetDimensionIndex("date");
        var pageIndex = googleInput.GetDimensionIndex("page");
        var keywordIndex = googleInput.GetDimensionIndex("query");

        // Only daily fetches need a date. Without a page index no row could be filtered or mapped,
        // so the method fails before sending any request.
        if ((!isPeriodic && !dateIndex.HasValue) || !pageIndex.HasValue)
        {
            return Result<List<SitePageKeywordAnalyticModel>>.Failure("Required dimensions are missing.");
        }

        // Authority holds the host and any non-default port; UrlBelongsToSite checks each page URL
        // against it.
        var siteDomain = application.Url.Authority;

        while (hasMoreRows)
        {
            var result = await _googleSearchAnalyticService.GetSearchAnalyticsAsync(googleInput, true, cancellationToken);
            if (!result.IsSuccess || result.Data == null)
            {
                return Result<List<SitePageKeywordAnalyticModel>>.Failure(result.Message);
            }

            foreach (var row in result.Data.Rows)
            {
                var page = row.Keys[pageIndex.Value];

                if (string.IsNullOrEmpty(page) || !UrlHelpers.UrlBelongsToSite(siteDomain, page))
                    continue;

                // Date stays null for periodic fetches and Keyword stays null for page-only
                // fetches, because their dimension indexes are null.
                var record = new SitePageKeywordAnalyticModel
                {
                    Clicks = row.Clicks,
                    Ctr = row.Ctr,
                    Impressions = row.Impressions,
                    Position = row.Position,
                    Date = dateIndex != null ? DateTime.Parse(row.Keys[dateIndex.Value]) : null,
                    Keyword = keywordIndex != null ? row.Keys[keywordIndex.Value] : null,
                    Page = page
                };

                rows.Add(record);
            }

            // A full response means more rows may follow. For example, with a RowLimit of 25000, a
            // response of 25000 rows asks for the next batch from row 25000, and a response of
            // 1200 rows ends the loop. If the total is an exact multiple of the limit, one extra
            // request returns zero rows.
            hasMoreRows = result.Data.Rows.Count == result.Data.RowLimit;
            // The offset counts every returned row, including the ones filtered out above, so it
            // stays in step with the service's result set.
            googleInput.StartRow += result.Data.Rows.Count;
        }
        return Result<List<SitePageKeywordAnalyticModel>>.Success(rows);
    }
}
