/*
 * Collects page views from Google Analytics for one CMS site, either per day or per period,
 * keeping only rows whose host name matches the host of the site's URL. Both public methods copy
 * the site mapping's analytics settings into a request. They then reuse that one request object,
 * moving its Offset forward after each page until the reported row count is reached. Matching rows
 * become absolute page URLs through BuildPageUrl. A failing page makes the whole call fail with
 * that page's message, and rows gathered so far are dropped.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal class GoogleAnalyticsDataSiteService : IGoogleAnalyticsDataSiteService
{
    private readonly IGoogleAnalyticsDataService _googleAnalyticsDataService;

    public GoogleAnalyticsDataSiteService(IGoogleAnalyticsDataService googleAnalyticsDataService)
    {
        _googleAnalyticsDataService = googleAnalyticsDataService;
    }


    /// <inheritdoc/>
    public async Task<Result<List<PageViews>>> GetPageViewsAsync(SiteMapping siteMapping, UnifiedApplication application, DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
    {
        var apiRequest = new GetPageViewsApiRequest
        {
            UserId = siteMapping.GaCmsUserId,
            PropertyId = siteMapping.GaPropertyId,
            Email = siteMapping.GaEmail,
            CountryId = siteMapping.GaCountryId,
            DataStreamId = siteMapping.GaDataStreamId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate)
        };

        var hasMoreData = true;
        var count = 0;
        var records = new List<PageViews>();
        var siteHostName = application.Url.Host;

        // Offset advances by every row returned, matched or not, so it tracks positions in the
        // API's full result set. For example, pages of 100 rows against a RowCount of 250 request
        // offsets 0, 100 and 200, then stop at count 250.
        while (hasMoreData)
        {
            apiRequest.Offset = count;

            var result = await _googleAnalyticsDataService.GetPageViewsAsync(apiRequest, cancellationToken);
            if (result.IsFailure || result.Data == null)
            {
                return Result<List<PageViews>>.Failure(result.Message);
            }

            var page = 0;
            foreach (var pageView in result.Data.Rows)
            {
                page++;

                // Host names are compared case-insensitively, so rows that differ from the site
                // host only in letter case are still kept.
                if (string.Equals(pageView.HostName, siteHostName, StringComparison.OrdinalIgnoreCase))
                {
                    var record = new PageViews
                    {
                        Page = BuildPageUrl(application.Url, pageView.HostName, pageView.PagePath),
                        Views = pageView.Views,
                        Date = pageView.Date,
                    };

                    records.Add(record);
                }
            }

            count += page;
            hasMoreData = count < result.Data.RowCount;
        }

        return Result<List<PageViews>>.Success(records);
    }



    /// <inheritdoc />
    public async Task<Result<List<PeriodicPageViews>>> GetPeriodicPageViewsAsync(
        SiteMapping siteMapping,
        UnifiedApplication application,
        DateTime startDate,
        DateTime endDate,
        GscPeriodType periodType,
        CancellationToken cancellationToken = default)
    {
        var apiRequest = new GetPeriodicPageViewsApiRequest
        {
            UserId = siteMapping.GaCmsUserId,
            PropertyId = siteMapping.GaPropertyId,
            Email = siteMapping.GaEmail,
            CountryId = siteMapping.GaCountryId,
            DataStreamId = siteMapping.GaDataStreamId,
            DateRanges = [DateTimeHelper.CreateDateRange(startDate, endDate)],
            PeriodType = periodType
        };

        var hasMoreData = true;
        var count = 0;
        var records = new List<PeriodicPageViews>();
        var siteHostName = application.Url.Host;

        // Same paging rule as GetPageViewsAsync; each record also carries the requested period
        // type, while its start and end dates come from the row.
        while (hasMoreData)
        {
            apiRequest.Offset = count;

            var result = await _googleAnalyticsDataService.GetPeriodicPageViewsAsync(apiRequest, cancellationToken);
            if (result.IsFailure || result.Data == null)
            {
                return Result<List<PeriodicPageViews>>.Failure(result.Message);
            }

            var page = 0;
            foreach (var pageView in result.Data.Rows)
            {
                page++;

                if (string.Equals(pageView.HostName, siteHostName, StringComparison.OrdinalIgnoreCase))
                {
                    var record = new PeriodicPageViews
                    {
                        Page = BuildPageUrl(application.Url, pageView.HostName, pageView.PagePath),
                        Views = pageView.Views,
                        StartDate = pageView.StartDate,
                        EndDate = pageView.EndDate,
                        PeriodType = periodType,
                    };

                    records.Add(record);
                }
            }

            count += page;
            hasMoreData = count < result.Data.RowCount;
        }

        return Result<List<PeriodicPageViews>>.Success(records);
    }


    /// <summary>
    /// Starts from the site URL so its scheme and port are kept, swaps in the host reported by
    /// Analytics and the page path, and clears any query or fragment before the result is
    /// normalized.
    /// </summary>
    private static string BuildPageUrl(Uri siteUrl, string hostName, string pagePath)
    {
        var urlBuilder = new UriBuilder(siteUrl)
        {
            Host = hostName,
            Path = pagePath,
            Query = string.Empty,
            Fragment = string.Empty
        };

        return UrlHelpers.NormalizeUrl(urlBuilder.Uri.ToString(), null, true);
    }
}
