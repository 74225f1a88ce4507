/*
 * GA4 insights for one CMS page. Every call resolves the page first: the content reference in
 * ContentId, the site (application) it belongs to, which must be the expected site when one is
 * given, that site's mapping with valid GA4 settings, and the page's public URL, whose path and host
 * filter the reports. The period picks a current and a previous range in the property's reporting
 * time zone, named "current" and "previous". The reports come from IGoogleAnalyticsDataService and
 * are reshaped into the Apis models. Like the GA4 dashboards, the data calls need the Traffic
 * Insights licence feature; the status check does not read any GA4 data.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using EPiServer;
using EPiServer.Core;
using GaDateRange = Google.Analytics.Data.V1Beta.DateRange;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General;

/// <summary>
/// Serves the page-level GA4 panels: each public method turns one page request into a GA4 report
/// request and reshapes the answer into a response model. Every data method follows the same path:
/// await the licence check, resolve the page with ResolvePageAsync, build the named current and
/// previous date ranges with GetDateRangesAsync, copy the mapping's GA4 identity onto the request
/// with Fill, call the data service, then map the result. A failure at any step returns a response
/// with IsSuccess false and the step's message, and no later step runs. The live methods skip the
/// date ranges and filter by the page title sent in the input, while the others filter by the
/// resolved path and host. No state is shared between calls beyond the injected services.
/// </summary>
internal class PageGa4InsightsService(
    IContentLoader contentLoader,
    UnifiedApplicationResolver applicationResolver,
    OptimizelyUrlHelper urlHelper,
    ISiteMappingLoader siteMappingLoader,
    IGoogleAnalyticsDataService dataService,
    IGoogleAnalyticsAdminService adminService,
    LicenseValidator licenseValidator,
    DorvatixOptions options,
    ILocalizationService localizationService) : IPageGa4InsightsService
{
    /// <summary>
    /// Name given to the current date range; the reports tag their rows with it and the lookups
    /// below match on it, so renaming it on one side makes every current metric fall back to zero
    /// or null.
    /// </summary>
    private const string Current = "current";
    /// <summary>
    /// Name given to the previous date range, matched the same way as Current against each row's
    /// DateRangeName.
    /// </summary>
    private const string Previous = "previous";

    /// <summary>
    /// What ResolvePageAsync yields: the loaded content, the GA4 mapping of its site, and the path
    /// and host taken from the page's absolute public URL, which later filter every dated report.
    /// </summary>
    private sealed record PageContext(IContent Content, SiteMapping SiteMapping, string PagePath, string HostName);

    /// <summary>
    /// IsConfigured is simply whether the full page resolution succeeded, including a mapping with
    /// valid GA4 settings; the response itself reports success even when the page is not
    /// configured. No expected site is passed, so a page of any site counts.
    /// </summary>
    public async Task<GetPageGa4StatusResponse> GetStatusAsync(GetPageGa4StatusInput input, CancellationToken cancellationToken = default)
    {
        var page = await ResolvePageAsync(input.ContentId, input.Language, null);
        return new GetPageGa4StatusResponse { IsSuccess = true, Data = new PageGa4StatusModel { IsConfigured = page.IsSuccess } };
    }

    /// <summary>
    /// Returns the CMS content name, not a GA4 page title; only the page must resolve, and no
    /// licence check or report runs.
    /// </summary>
    public async Task<GetPageGa4PageTitleResponse> GetPageTitleAsync(GetPageGa4PageTitleInput input, CancellationToken cancellationToken = default)
    {
        var page = await ResolvePageAsync(input.ContentId, input.Language, null);
        return page.IsFailure
            ? new GetPageGa4PageTitleResponse { IsSuccess = false, Message = page.Message }
            : new GetPageGa4PageTitleResponse { IsSuccess = true, Data = new PageGa4PageTitleModel { PageTitle = page.Data.Content.Name } };
    }

    public async Task<GetPageAudienceOverviewResponse> GetAudienceOverviewAsync(GetPageAudienceOverviewInput input, CancellationToken cancellationToken = default)
    {
        // Awaited before anything else, so the licence check comes ahead of any content or mapping
        // lookup.
        await licenseValidator.EnsureTrafficInsightsFeatureAsync();
        var page = await ResolvePageAsync(input.ContentId, input.Language, input.ExpectedSiteDefinitionId);
        if (page.IsFailure)
        {
            return new GetPageAudienceOverviewResponse { IsSuccess = false, Message = page.Message };
        }

        // Fill runs after the initializer has set the dates and filters, and adds the property and
        // credential fields from the page's mapping.
        var request = Fill(new GetPageAudienceOverviewApiRequest { DateRanges = await GetDateRangesAsync(input.Period, page.Data, cancellationToken), PagePath = page.Data.PagePath, HostName = page.Data.HostName }, page.Data);
        var result = await dataService.GetPageAudienceOverviewAsync(request, cancellationToken);
        // Both a failed result and a successful one without data end the call, passing on the data
        // service's message.
        if (result.IsFailure || result.Data is null)
        {
            return new GetPageAudienceOverviewResponse { IsSuccess = false, Message = result.Message };
        }

        // Picks the row for one date range; a missing row gives zeros rather than null, so a
        // report with only a current row shows 0 users for the previous period.
        PageAudienceOverviewMetricsModel Metrics(string name)
        {
            var item = result.Data.Items.FirstOrDefault(x => x.DateRangeName == name);
            return new PageAudienceOverviewMetricsModel { ActiveUsers = item?.ActiveUsers ?? 0, NewUsers = item?.NewUsers ?? 0, ReturningActiveUsers = item?.ReturningActiveUsers ?? 0 };
        }

        return new GetPageAudienceOverviewResponse
        {
            IsSuccess = true,
            Data = new PageAudienceOverviewModel
            {
                PropertyQuota = result.Data.PropertyQuota,
                Current = Metrics(Current),
                Previous = Metrics(Previous),
                Period = input.Period,
                PeriodType = input.Period.GetPeriodType()
            }
        };
    }

    public async Task<GetPageAudienceBreakdownResponse> GetAudienceBreakdownAsync(GetPageAudienceBreakdownInput input, CancellationToken cancellationToken = default)
    {
        await licenseValidator.EnsureTrafficInsightsFeatureAsync();
        var page = await ResolvePageAsync(input.ContentId, input.Language, input.ExpectedSiteDefinitionId);
        if (page.IsFailure)
        {
            return new GetPageAudienceBreakdownResponse { IsSuccess = false, Message = page.Message };
        }

        // Dimension, Limit and sorting pass straight through to the data service; this method does
        // not check them.
        var request = Fill(new GetPageAudienceBreakdownApiRequest
        {
            DateRanges = await GetDateRangesAsync(input.Period, page.Data, cancellationToken),
            PagePath = page.Data.PagePath,
            HostName = page.Data.HostName,
            Dimension = input.Dimension,
            Limit = input.Limit,
            SortBy = input.SortBy,
            SortDesc = input.SortDesc
        }, page.Data);
        var result = await dataService.GetPageAudienceBreakdownAsync(request, cancellationToken);
        if (result.IsFailure || result.Data is null)
        {
            return new GetPageAudienceBreakdownResponse { IsSuccess = false, Message = result.Message };
        }

        // The current total falls back to 0 but the previous total stays null when its row is
        // missing, so the client can tell an empty previous period from one that was not returned.
        return new GetPageAudienceBreakdownResponse
        {
            IsSuccess = true,
            PropertyQuota = result.Data.PropertyQuota,
            Dimension = input.Dimension,
            CurrentTotalActiveUsers = result.Data.Totals.FirstOrDefault(x => x.DateRangeName == Current)?.ActiveUsers ?? 0,
            PreviousTotalActiveUsers = result.Data.Totals.FirstOrDefault(x => x.DateRangeName == Previous)?.ActiveUsers,
            Data = result.Data.Items.Select(item => new PageAudienceBreakdownItemModel
            {
                Value = string.Join(", ", item.DimensionValues),
                CurrentActiveUsers = item.CurrentActiveUsers,
                PreviousActiveUsers = item.PreviousActiveUsers
            }).ToList()
        };
    }

    public async Task<GetPageGa4ContentOverviewResponse> GetContentOverviewAsync(GetPageGa4ContentOverviewInput input, CancellationToken cancellationToken = default)
    {
        await licenseValidator.EnsureTrafficInsightsFeatureAsync();
        var page = await ResolvePageAsync(input.ContentId, input.Language, input.ExpectedSiteDefinitionId);
        if (page.IsFailure)
        {
            return new GetPageGa4ContentOverviewResponse { IsSuccess = false, Message = page.Message };
        }

        // Computed once so the overview and the trend report cover exactly the same current
        // window.
        var dateRanges = await GetDateRangesAsync(input.Period, page.Data, cancellationToken);
        var overview = await dataService.GetPageContentOverviewAsync(Fill(new GetPageContentOverviewApiRequest { DateRanges = dateRanges, PagePath = page.Data.PagePath, HostName = page.Data.HostName }, page.Data), cancellationToken);
        // Two reports are needed; if either fails the whole overview fails and no partial data is
        // returned.
        if (overview.IsFailure || overview.Data is null)
        {
            return new GetPageGa4ContentOverviewResponse { IsSuccess = false, Message = overview.Message };
        }

        // The trend covers the current range only, one point per day.
        var trend = await dataService.GetPageContentTrendAsync(Fill(new GetPageContentTrendApiRequest { DateRanges = dateRanges.Where(x => x.Name == Current).ToList(), PagePath = page.Data.PagePath, HostName = page.Data.HostName }, page.Data), cancellationToken);
        if (trend.IsFailure || trend.Data is null)
        {
            return new GetPageGa4ContentOverviewResponse { IsSuccess = false, Message = trend.Message };
        }

        // A missing row gives an empty metrics model. Averages are derived from totals: 300
        // engagement seconds over 4 active users give 75, and 10 views over 4 sessions give 2.5;
        // each is null when its denominator is zero.
        PageGa4ContentOverviewMetricsModel Metrics(string name)
        {
            var item = overview.Data.Items.FirstOrDefault(x => x.DateRangeName == name);
            return item is null
                ? new PageGa4ContentOverviewMetricsModel()
                : new PageGa4ContentOverviewMetricsModel
                {
                    Views = item.Views,
                    AvgEngagementTimeSeconds = Divide(item.EngagementDurationSeconds, item.ActiveUsers),
                    EngagedSessions = item.EngagedSessions,
                    KeyEvents = item.KeyEvents,
                    EngagementRate = item.EngagementRate,
                    BounceRate = item.BounceRate,
                    ViewsPerSession = Divide(item.Views, item.Sessions)
                };
        }

        return new GetPageGa4ContentOverviewResponse
        {
            IsSuccess = true,
            Data = new PageGa4ContentOverviewModel
            {
                PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(overview.Data.PropertyQuota, trend.Data.PropertyQuota),
                Current = Metrics(Current),
                Previous = Metrics(Previous),
                Trend = trend.Data.Items.Select(item =>
                {
                    // GA4 returns each trend date as a string; each point becomes a one-day range
                    // from and to that date.
                    var date = GoogleAnalyticsDateTimeHelper.ParseOutputDate(item.Date);
                    return new PageGa4ContentTrendPointModel
                    {
                        DateRange = new DateRange(date, date),
                        Date = date,
                        Views = item.Views,
                        AvgEngagementTimeSeconds = Divide(item.EngagementDurationSeconds, item.ActiveUsers),
                        EngagedSessions = item.EngagedSessions,
                        KeyEvents = item.KeyEvents,
                        EngagementRate = Divide(item.EngagedSessions, item.Sessions),
                        BounceRate = item.Sessions == 0 ? null : 1 - Divide(item.EngagedSessions, item.Sessions),
                        ViewsPerSession = Divide(item.Views, item.Sessions)
                    };
                }).ToList()
            }
        };
    }

    public async Task<GetPageGa4ContentEventsResponse> GetContentEventsAsync(GetPageContentEventsInput input, CancellationToken cancellationToken = default)
    {
        await licenseValidator.EnsureTrafficInsightsFeatureAsync();
        var page = await ResolvePageAsync(input.ContentId, input.Language, input.ExpectedSiteDefinitionId);
        if (page.IsFailure)
        {
            return new GetPageGa4ContentEventsResponse { IsSuccess = false, Message = page.Message };
        }

        var request = Fill(new GetPageTopEventsComparisonApiRequest
        {
            DateRanges = await GetDateRangesAsync(input.Period, page.Data, cancellationToken),
            PagePath = page.Data.PagePath,
            HostName = page.Data.HostName,
            OnlyKeyEvent = input.OnlyKeyEvent,
            Limit = input.Limit
        }, page.Data);
        var result = await dataService.GetPageTopEventsComparisonAsync(request, cancellationToken);
        if (result.IsFailure || result.Data is null)
        {
            return new GetPageGa4ContentEventsResponse { IsSuccess = false, Message = result.Message };
        }

        // When the report counted key events, each item's current count is its KeyEvents value,
        // otherwise its event count; the previous count is item.PreviousCount in both cases.
        var countsKeyEvents = string.Equals(result.Data.CountMetric, "keyEvents", StringComparison.Ordinal);
        return new GetPageGa4ContentEventsResponse
        {
            IsSuccess = true,
            PropertyQuota = result.Data.PropertyQuota,
            OnlyKeyEvent = input.OnlyKeyEvent,
            CountMetric = result.Data.CountMetric,
            CurrentTotalCount = result.Data.TotalCount,
            PreviousTotalCount = result.Data.PreviousTotalCount,
            Data = result.Data.Items.Select(item => new PageGa4ContentEventItemModel
            {
                EventName = item.EventName,
                CurrentCount = countsKeyEvents ? item.KeyEvents : item.EventCountValue,
                PreviousCount = item.PreviousCount
            }).ToList()
        };
    }

    public async Task<GetPageGa4ContentLinksResponse> GetContentLinksAsync(GetPageContentLinksInput input, CancellationToken cancellationToken = default)
    {
        // Outbound link clicks: click events marked outbound, by link URL.
        var (result, message) = await GetEventBreakdownAsync(input, "click", ["linkUrl"], input.Limit, true, cancellationToken);
        if (result is null)
        {
            return new GetPageGa4ContentLinksResponse { IsSuccess = false, Message = message };
        }

        return new GetPageGa4ContentLinksResponse
        {
            IsSuccess = true,
            PropertyQuota = result.PropertyQuota,
            CurrentTotalClicks = result.TotalCount,
            PreviousTotalClicks = result.PreviousTotalCount,
            Data = result.Items.Select(item => new PageGa4ContentLinkItemModel { Url = item.Value, CurrentClicks = item.Count, PreviousClicks = item.PreviousCount }).ToList()
        };
    }

    public async Task<GetPageGa4ContentDownloadsResponse> GetContentDownloadsAsync(GetPageContentDownloadsInput input, CancellationToken cancellationToken = default)
    {
        // File downloads by file name, with the link URL as the second value.
        var (result, message) = await GetEventBreakdownAsync(input, "file_download", ["fileName", "linkUrl"], input.Limit, false, cancellationToken);
        if (result is null)
        {
            return new GetPageGa4ContentDownloadsResponse { IsSuccess = false, Message = message };
        }

        return new GetPageGa4ContentDownloadsResponse
        {
            IsSuccess = true,
            PropertyQuota = result.PropertyQuota,
            CurrentTotalDownloads = result.TotalCount,
            PreviousTotalDownloads = result.PreviousTotalCount,
            Data = result.Items.Select(item => new PageGa4ContentDownloadItemModel { FileName = item.Value, Url = item.SecondaryValue, CurrentDownloads = item.Count, PreviousDownloads = item.PreviousCount }).ToList()
        };
    }

    public async Task<GetPageGa4LiveOverviewResponse> GetLiveOverviewAsync(GetPageGa4LiveInput input, CancellationToken cancellationToken = default)
    {
        await licenseValidator.EnsureTrafficInsightsFeatureAsync();
        // Realtime calls get no expected site check and no date ranges; only the mapping and the
        // page title from the input reach the request.
        var page = await ResolvePageAsync(input.ContentId, input.Language, null);
        if (page.IsFailure)
        {
            return new GetPageGa4LiveOverviewResponse { IsSuccess = false, Message = page.Message };
        }

        // The page title comes from the input, not from the resolved content, so the realtime
        // report is filtered by whatever title the client sends.
        var result = await dataService.GetPageRealtimeOverviewAsync(Fill(new GetPageRealtimeOverviewApiRequest { PageTitle = input.PageTitle }, page.Data), cancellationToken);
        if (result.IsFailure || result.Data is null)
        {
            return new GetPageGa4LiveOverviewResponse { IsSuccess = false, Message = result.Message };
        }

        return new GetPageGa4LiveOverviewResponse
        {
            IsSuccess = true,
            Data = new PageGa4LiveOverviewModel
            {
                PropertyQuota = result.Data.PropertyQuota,
                Overview = new PageGa4Section<PageGa4LiveOverviewValueModel>
                {
                    Value = new PageGa4LiveOverviewValueModel
                    {
                        ActiveUsers = result.Data.ActiveUsers,
                        ActiveUsersPreviousMinute = result.Data.ActiveUsersPreviousMinute,
                        Views = result.Data.Views,
                        Events = result.Data.Events,
                        KeyEvents = result.Data.KeyEvents
                    }
                }
            }
        };
    }

    public async Task<GetPageGa4LiveTrendResponse> GetLiveTrendAsync(GetPageGa4LiveInput input, CancellationToken cancellationToken = default)
    {
        await licenseValidator.EnsureTrafficInsightsFeatureAsync();
        // Same resolution as the live overview; each point is keyed by how many minutes ago it was
        // measured.
        var page = await ResolvePageAsync(input.ContentId, input.Language, null);
        if (page.IsFailure)
        {
            return new GetPageGa4LiveTrendResponse { IsSuccess = false, Message = page.Message };
        }

        var result = await dataService.GetPageRealtimeTrendAsync(Fill(new GetPageRealtimeTrendApiRequest { PageTitle = input.PageTitle }, page.Data), cancellationToken);
        if (result.IsFailure || result.Data is null)
        {
            return new GetPageGa4LiveTrendResponse { IsSuccess = false, Message = result.Message };
        }

        return new GetPageGa4LiveTrendResponse
        {
            IsSuccess = true,
            Data = new PageGa4LiveTrendModel
            {
                PropertyQuota = result.Data.PropertyQuota,
                Trend = new PageGa4Section<PageGa4LiveTrendValueModel>
                {
                    Value = new PageGa4LiveTrendValueModel
                    {
                        Points = result.Data.Items.Select(item => new PageGa4LiveTrendPointModel
                        {
                            MinutesAgo = item.MinutesAgo,
                            ActiveUsers = item.ActiveUsers,
                            EventCount = item.EventCount,
                            PageViews = item.PageViews
                        }).ToList()
                    }
                }
            }
        };
    }

    public async Task<GetPageGa4LiveBreakdownResponse> GetLiveBreakdownAsync(GetPageGa4LiveBreakdownInput input, CancellationToken cancellationToken = default)
    {
        await licenseValidator.EnsureTrafficInsightsFeatureAsync();
        var page = await ResolvePageAsync(input.ContentId, input.Language, null);
        if (page.IsFailure)
        {
            return new GetPageGa4LiveBreakdownResponse { IsSuccess = false, Message = page.Message };
        }

        // One more row than asked for tells whether more values exist.
        var result = await dataService.GetPageRealtimeBreakdownAsync(Fill(new GetPageRealtimeBreakdownApiRequest { PageTitle = input.PageTitle, Dimension = input.Dimension, Limit = input.Limit + 1 }, page.Data), cancellationToken);
        if (result.IsFailure || result.Data is null)
        {
            return new GetPageGa4LiveBreakdownResponse { IsSuccess = false, Message = result.Message };
        }

        // Materialized once because it is both counted and trimmed below.
        var items = result.Data.Items.ToList();
        return new GetPageGa4LiveBreakdownResponse
        {
            IsSuccess = true,
            Data = new PageGa4LiveBreakdownModel
            {
                PropertyQuota = result.Data.PropertyQuota,
                Dimension = input.Dimension,
                Breakdown = new PageGa4Section<PageGa4LiveBreakdownValueModel>
                {
                    Value = new PageGa4LiveBreakdownValueModel
                    {
                        Total = result.Data.Total,
                        HasMore = items.Count > input.Limit,
                        Items = items.Take(input.Limit).Select(item => new PageGa4LiveBreakdownItemModel
                        {
                            Key = item.DimensionValue,
                            Label = item.DimensionValue,
                            Value = item.Value,
                            Share = result.Data.Total == 0 ? null : Math.Round((decimal)item.Value / result.Data.Total, 4)
                        }).ToList()
                    }
                }
            }
        };
    }

    /// <summary>
    /// Common path of the links and downloads reports: returns either the data with a null message
    /// or null with the failure message, so callers check only the result.
    /// </summary>
    private async Task<(GetPageContentEventBreakdownApiResults? Result, string? Message)> GetEventBreakdownAsync(
        GetPageGa4Input input, string eventName, string[] dimensions, int limit, bool outboundOnly, CancellationToken cancellationToken)
    {
        await licenseValidator.EnsureTrafficInsightsFeatureAsync();
        var page = await ResolvePageAsync(input.ContentId, input.Language, input.ExpectedSiteDefinitionId);
        if (page.IsFailure)
        {
            return (null, page.Message);
        }

        var request = Fill(new GetPageContentEventBreakdownApiRequest
        {
            DateRanges = await GetDateRangesAsync(input.Period, page.Data, cancellationToken),
            PagePath = page.Data.PagePath,
            HostName = page.Data.HostName,
            EventName = eventName,
            Dimensions = dimensions,
            Limit = limit,
            OutboundOnly = outboundOnly
        }, page.Data);
        var result = await dataService.GetPageContentEventBreakdownAsync(request, cancellationToken);
        // A failed call and a call with no data are treated alike, as in the public methods.
        return result.IsFailure || result.Data is null ? (null, result.Message) : (result.Data, null);
    }

    /// <summary>
    /// Resolves the page, its site and the site's GA4 mapping. Each missing link gives a failure
    /// with the message the dashboards use for it.
    /// </summary>
    private async Task<Result<PageContext>> ResolvePageAsync(string contentId, string language, Guid? expectedSiteDefinitionId)
    {
        // An unparsable id and content missing in the requested language give the same page
        // insights failure.
        if (!ContentReference.TryParse(contentId, out var contentLink)
            || !contentLoader.TryGet<IContent>(contentLink, new System.Globalization.CultureInfo(language), out var content))
        {
            return Result<PageContext>.Failure(localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights));
        }

        var application = applicationResolver.GetByContent(contentLink, true);
        // A page whose site differs from the expected one is reported like a site without a
        // mapping, with the same message.
        if (application is null || (expectedSiteDefinitionId is not null && application.Id != expectedSiteDefinitionId))
        {
            return Result<PageContext>.Failure(localizationService.Translate(() => LocalizationResources.SeoManager.SiteMappingNotFound));
        }

        // All mappings are listed on every call and the first one for the site is used; it must
        // also have valid GA4 settings for the configured OAuth mode.
        var siteMapping = (await siteMappingLoader.ListAsync()).FirstOrDefault(x => x.SiteDefinitionId == application.Id);
        if (siteMapping is null || !siteMapping.HasValidGoogleAnalyticsSettings(options.GoogleServices.UseOAuth))
        {
            return Result<PageContext>.Failure(localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.NotAuthorizedMessage));
        }

        // Only an absolute public URL is accepted. AbsolutePath drops the query string and Host
        // drops the scheme and port, so the report filters match the page regardless of those.
        var url = urlHelper.GetPublicUrl(contentLink, language, application);
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return Result<PageContext>.Failure(localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights));
        }

        return Result<PageContext>.Success(new PageContext(content, siteMapping, uri.AbsolutePath, uri.Host));
    }

    /// <summary>
    /// Dates are worked out in the property's own reporting time zone, read from GA4 on each call,
    /// and anchored to the current UTC time; the list holds the current range first, then the
    /// previous one.
    /// </summary>
    private async Task<List<GaDateRange>> GetDateRangesAsync(PeriodLength period, PageContext page, CancellationToken cancellationToken)
    {
        var timeZone = await adminService.GetMappedPropertyTimeZoneAsync(page.SiteMapping.GaCmsUserId, page.SiteMapping.GaEmail, page.SiteMapping.GaPropertyId, cancellationToken);
        // The helper returns the previous range first; the tuple order here must match it or the
        // names would be swapped.
        var (previous, current) = Ga4ReportingDateRangeHelper.GetDateRangesFromPeriodLength(period, Ga4ReportingDateRangeHelper.ResolveReportingTimeZone(timeZone), DateTimeOffset.UtcNow);
        return
        [
            SeoDashboardServiceBase.CreateNamedDateRange(current.FromDate, current.ToDate, Current),
            SeoDashboardServiceBase.CreateNamedDateRange(previous.FromDate, previous.ToDate, Previous)
        ];
    }

    /// <summary>
    /// Sets the mapping id, CMS user, email, property, data stream and country on the request and
    /// returns the same instance, so it can wrap an object initializer inline.
    /// </summary>
    private static T Fill<T>(T request, PageContext page) where T : GetGoogleAnalyticsPropertyApiRequest
    {
        request.SiteMappingId = page.SiteMapping.Id;
        request.UserId = page.SiteMapping.GaCmsUserId;
        request.Email = page.SiteMapping.GaEmail;
        request.PropertyId = page.SiteMapping.GaPropertyId;
        request.DataStreamId = page.SiteMapping.GaDataStreamId;
        request.CountryId = page.SiteMapping.GaCountryId;
        return request;
    }

    /// <summary>
    /// Decimal division by zero would throw, so a zero denominator gives null, which the models
    /// show as no value.
    /// </summary>
    private static decimal? Divide(decimal numerator, decimal denominator) => denominator == 0 ? null : numerator / denominator;
}
