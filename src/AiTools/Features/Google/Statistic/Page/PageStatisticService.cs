/*
 * Serves page-level search and analytics figures: a summary with graph data for one page, paged
 * and sorted page lists, pages for one keyword, the tracked page behind a content item, and page
 * details. Each statistics method first loads the site mapping and checks whether its Analytics
 * and Search Console settings are valid. It queries only the sources that pass, leaving their
 * figures null or empty otherwise. The period's type picks between the daily repositories (Daily)
 * and the periodic repositories, which take the period type as an argument. Page titles come from
 * routing each stored URL back to CMS content, and failures there are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.Web;
using EPiServer.Web.Routing;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Page;

internal class PageStatisticService : IPageStatisticService
{
    #region Fields

    /// <summary>
    /// Read only when the period type is Daily; _periodicPageKeywordRepository serves every other
    /// period type with the same kinds of queries.
    /// </summary>
    private readonly IGscPageKeywordRepository _gscPageKeywordRepository;
    /// <summary>
    /// Daily view rows keyed by a single Date, whereas the periodic repository below returns rows
    /// with StartDate and EndDate.
    /// </summary>
    private readonly IGaPageViewsRepository _pageViewsRepository;
    private readonly IPeriodicGaPageViewsRepository _periodicPageViewsRepository;
    private readonly IUrlResolver _urlResolver;
    private readonly UnifiedApplicationResolver _unifiedApplicationResolver;
    private readonly ILocalizationService _localizationService;
    private readonly IGscPageRepository _pageRepository;
    private readonly ISiteMappingLoader _siteMappingLoader;
    private readonly IGscPageKeywordPeriodicRepository _periodicPageKeywordRepository;
    private readonly Shared.OptimizelyUrlHelper _urlHelper;
    private readonly DorvatixOptions _options;
    /// <summary>
    /// Not set by the constructor; filled on first use through the Logger property.
    /// </summary>
    private ILogger _logger;

    #endregion

    #region Constructors

    public PageStatisticService(
        IGscPageKeywordRepository gscPageKeywordRepository,
        IGaPageViewsRepository pageViewsRepository,
        IPeriodicGaPageViewsRepository periodicPageViewsRepository,
        IUrlResolver urlResolver,
        UnifiedApplicationResolver unifiedApplicationResolver,
        ILocalizationService localizationService,
        IGscPageRepository pageRepository,
        ISiteMappingLoader siteMappingLoader,
        IGscPageKeywordPeriodicRepository periodicPageKeywordRepository,
        Shared.OptimizelyUrlHelper urlHelper,
        DorvatixOptions options)
    {
        _gscPageKeywordRepository = gscPageKeywordRepository;
        _pageViewsRepository = pageViewsRepository;
        _periodicPageViewsRepository = periodicPageViewsRepository;
        _urlResolver = urlResolver;
        _unifiedApplicationResolver = unifiedApplicationResolver;
        _localizationService = localizationService;
        _pageRepository = pageRepository;
        _siteMappingLoader = siteMappingLoader;
        _periodicPageKeywordRepository = periodicPageKeywordRepository;
        _urlHelper = urlHelper;
        _options = options;
    }
    /// <summary>
    /// The first access creates the logger and stores it in _logger, and later accesses reuse it.
    /// </summary>
    private ILogger Logger => _logger ??= LogManager.GetLogger(typeof(PageStatisticService));

    #endregion

    #region Public Methods

    /// <summary>
    /// Both SiteMappingId and GscPageId must be set, because `!.Value` throws on a null nullable.
    /// If the mapping is missing, both settings flags become false, and the response then carries
    /// only graph ranges plus null view and search figures.
    /// </summary>
    public async Task<GetPageStatisticResponse> GetPageStatisticAsync(GetPageStatisticInput input, CancellationToken cancellationToken = default)
    {
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);
        var hasGoogleAnalyticSettings = siteMapping?.HasValidGoogleAnalyticsSettings(_options.GoogleServices.UseOAuth) ?? false;
        var hasGoogleSearchConsoleSettings = siteMapping?.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth) ?? false;
        // The previous range is the comparison window for every "Previous" and "Difference" value
        // built below.
        var (previousRange, currentRange) = GscHelpers.GetDateRangesFromPeriodLength(input.Period);

        var (previousFrom, previousTo) = (previousRange.FromDate, previousRange.ToDate);
        var (currentFrom, currentTo) = (currentRange.FromDate, currentRange.ToDate);

        var periodType = input.Period.GetPeriodType();

        if (periodType == GscPeriodType.Daily)
        {
            // Left null when Search Console is not configured; CreateStatisticSummary then fills
            // only views and graph ranges.
            var summary = hasGoogleSearchConsoleSettings
                ? await _gscPageKeywordRepository.GetPageSummaryByPageAsync(input.SiteMappingId!.Value, input.GscPageId!.Value, currentFrom, currentTo, previousFrom, previousTo, cancellationToken)
                : null;

            var gscPageMetrics = hasGoogleSearchConsoleSettings
                ? await _gscPageKeywordRepository.GetPageMetricsAsync(input.SiteMappingId!.Value, input.GscPageId!.Value, currentFrom, currentTo, cancellationToken)
                : [];

            decimal? views = null;
            decimal? previousViews = null;
            IEnumerable<GaPageViews> pageViewsData = null;
            // Graph buckets are counted back from the end of the current range, and the period
            // decides their number and size.
            var ranges = DateTimeHelper.GetGraphRangesFromPeriodLength(currentRange.ToDate, input.Period);
            if (hasGoogleAnalyticSettings)
            {
                // One query spans previous From through current To and is split in memory below.
                // If there are no graph ranges, the query is skipped and both view totals become
                // 0.
                var pageViews = ranges.Count > 0
                    ? await _pageViewsRepository.GetManyAsync(input.SiteMappingId!.Value, previousRange.FromDate, currentRange.ToDate, input.GscPageId, cancellationToken)
                    : [];
                // Rows on or after the current start count as current, and rows on or before the
                // previous end count as previous. A row dated between those two bounds falls in
                // neither.
                pageViewsData = pageViews.Where(x => x.Date >= currentRange.FromDate);
                var previousViewsData = pageViews.Where(x => x.Date <= previousRange.ToDate);
                // Sum over no rows gives 0, so views is null only when Analytics is not
                // configured, and 0 when it is configured but has no data.
                views = pageViewsData.Sum(x => x.Views);
                previousViews = previousViewsData.Sum(x => x.Views);
            }

            // Keyword counts are taken per graph range so each bucket of the chart gets its own
            // count.
            var countKeywordsPerPageRangeData = hasGoogleSearchConsoleSettings
                ? await _gscPageKeywordRepository.CountKeywordsAsync(input.SiteMappingId!.Value, input.GscPageId, ranges, cancellationToken)
                : [];

            // Merges search metrics, view rows and keyword counts onto the graph buckets; null
            // pageViewsData is passed through when Analytics is off.
            var summaryGraphRanges = GscHelpers.SummaryGraphRanges(ranges, gscPageMetrics, pageViewsData, countKeywordsPerPageRangeData);

            return new GetPageStatisticResponse
            {
                Data = CreateStatisticSummary(input.GscPageId!.Value, summary, views, previousViews, summaryGraphRanges),
            };
        }
        else
        {
            var summary = hasGoogleSearchConsoleSettings
                ? await _periodicPageKeywordRepository.GetPageSummaryByPageAsync(input.SiteMappingId!.Value, currentFrom, currentTo, previousFrom, previousTo, periodType, input.GscPageId!.Value, cancellationToken)
                : null;

            var gscPageMetrics = hasGoogleSearchConsoleSettings
                ? await _periodicPageKeywordRepository.GetPageMetricsAsync(input.SiteMappingId!.Value, input.GscPageId!.Value, currentFrom, currentTo, periodType, cancellationToken)
                : [];

            decimal? previousViews = null;
            decimal? views = null;
            IEnumerable<GaPageViewsPeriodic> pageViewsData = null;
            var ranges = DateTimeHelper.GetGraphRangesFromPeriodLength(currentRange.ToDate, input.Period);
            if (hasGoogleAnalyticSettings)
            {
                var pageViews = ranges.Count > 0
                    ? await _periodicPageViewsRepository.GetManyAsync(input.SiteMappingId!.Value, previousRange.FromDate, currentRange.ToDate, periodType, input.GscPageId, cancellationToken)
                    : [];
                // Periodic rows are assigned by StartDate for the current side and by EndDate for
                // the previous side. A row that starts before the current range and ends after the
                // previous range counts in neither.
                pageViewsData = pageViews.Where(x => x.StartDate >= currentRange.FromDate);
                var previousViewsData = pageViews.Where(x => x.EndDate <= previousRange.ToDate);
                previousViews = previousViewsData.Sum(x => x.Views);
                views = pageViewsData.Sum(x => x.Views);
            }

            // The periodic count takes the whole current range instead of the graph buckets used
            // in the daily branch.
            var countKeywordsPerPageRangeData = hasGoogleSearchConsoleSettings
                ? await _periodicPageKeywordRepository.CountKeywordsAsync(input.SiteMappingId!.Value, input.GscPageId, currentRange.FromDate, currentRange.ToDate, periodType, cancellationToken)
                : [];

            var summaryGraphRanges = GscHelpers.SummaryGraphRanges(ranges, gscPageMetrics, pageViewsData, countKeywordsPerPageRangeData);

            return new GetPageStatisticResponse
            {
                Data = CreateStatisticSummary(input.GscPageId!.Value, summary, views, previousViews, summaryGraphRanges),
            };
        }
    }

    /// <summary>
    /// Walks from content to site, then to site mapping, public URL and stored page, in that order
    /// because each step needs the previous result. The first step that fails returns IsSuccess
    /// false with a localized message and a fixed error code.
    /// </summary>
    public async Task<GetPageByContentIdResponse> GetPageByContentIdAsync(GetPageByContentIdInput input, CancellationToken cancellationToken)
    {
        var contentReference = new ContentReference(input.ContentId);

        var unifiedApplication = _unifiedApplicationResolver.GetByContent(contentReference, true);
        if (unifiedApplication == null)
        {
            return new GetPageByContentIdResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.Site.SiteNotFound),
                ErrorCode = "site_not_found"
            };
        }

        var siteMappings = await _siteMappingLoader.ListAsync();
        // A null mapping list also ends here, as site_mapping_not_found, through the `?.`
        // operator.
        var siteMapping = siteMappings?.FirstOrDefault(x => x.SiteDefinitionId == unifiedApplication.Id);
        if (siteMapping == null)
        {
            return new GetPageByContentIdResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.SiteMappingNotFound),
                ErrorCode = "site_mapping_not_found"
            };
        }

        var publicUrl = _urlHelper.GetPublicUrl(contentReference, input.Language, unifiedApplication);
        if (string.IsNullOrWhiteSpace(publicUrl))
        {
            return new GetPageByContentIdResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.General.PublicUrlNotFound),
                ErrorCode = "public_url_not_found"
            };
        }

        // The stored page is looked up by this normalized form, so the URL must match how tracked
        // pages are saved for the lookup to succeed.
        var normalizedUrl = _urlHelper.NormalizeUrl(publicUrl);
        Logger.Information(@$"Public url of the content {contentReference}: {normalizedUrl}");

        // The lookup uses the URL alone, and the returned SiteMappingId comes from the stored page
        // rather than from siteMapping found above.
        var gscPage = await _pageRepository.GetAsync(normalizedUrl, cancellationToken);
        if (gscPage == null)
        {
            return new GetPageByContentIdResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GscPageNotFound),
                ErrorCode = "gsc_page_not_found"
            };
        }

        return new GetPageByContentIdResponse
        {
            IsSuccess = true,
            Data = new GetPageByContentIdResult
            {
                GscPageId = gscPage.Id,
                SiteMappingId = gscPage.SiteMappingId,
                Url = gscPage.Url
            }
        };
    }

    /// <summary>
    /// Sorting, searching and paging happen in the repository; this method then adds positions for
    /// the pages on the returned page of results only.
    /// </summary>
    public async Task<ListPageStatisticResponse> ListAsync(ListPageStatisticInput input, CancellationToken cancellationToken = default)
    {
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);
        var hasGoogleAnalyticSettings = siteMapping?.HasValidGoogleAnalyticsSettings(_options.GoogleServices.UseOAuth) ?? false;
        var hasGoogleSearchConsoleSettings = siteMapping?.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth) ?? false;
        var (previousRange, currentRange) = GscHelpers.GetDateRangesFromPeriodLength(input.Period);

        var periodType = input.Period.GetPeriodType();

        if (periodType == GscPeriodType.Daily)
        {
            var result = await _gscPageKeywordRepository.GetPageAggregatesAsync(input.SiteMappingId!.Value, input.Period, input.SearchText, input.SortBy, input.SortDesc, input.Page, input.ItemsPerPage, false, cancellationToken: cancellationToken);
            var (pages, pagination) = result;
            IEnumerable<GscPagePositionProjected> positionData = Array.Empty<GscPagePositionProjected>();

            if (hasGoogleSearchConsoleSettings)
            {
                // A deferred query over the current result page, so at most ItemsPerPage pages
                // have their positions fetched.
                var pageIds = pages.Select(x => x.GscPageId);

                var positions = await _gscPageKeywordRepository.GetPagePositionsAsync(
                    input.SiteMappingId!.Value,
                    pageIds,
                    previousRange.FromDate,
                    currentRange.ToDate,
                    cancellationToken);

                // For each page, keeps only its latest row dated on or before the previous range's
                // end, as its single previous position. OfType drops any null and narrows the
                // element type.
                var previousPositions = positions
                    .Where(x => x.Date <= previousRange.ToDate)
                    .GroupBy(x => x.GscPageId)
                    .Select(x => x.OrderByDescending(y => y.Date).FirstOrDefault())
                    .OfType<GscPagePositionProjected>();

                // Current-range rows plus one previous row per page. The whole combined set goes
                // to every Build call, which receives the rows for all listed pages.
                positionData = positions.Where(x => x.Date >= currentRange.FromDate).Concat(previousPositions);
            }

            // Data is a deferred Select, so Build and the title lookups run each time the response
            // data is enumerated. Passing the title as a delegate lets Build decide whether to
            // resolve it.
            return new ListPageStatisticResponse
            {
                Data = pages.Select(pageAggregate => PageStatisticModelBuilder.Build(
                    pageAggregate,
                    positionData,
                    hasGoogleAnalyticSettings,
                    hasGoogleSearchConsoleSettings,
                    () => GetPageTitle(pageAggregate.Url))),
                Pagination = pagination
            };
        }
        else
        {
            // Same flow as the daily branch, but with periodic repositories and the period type
            // passed through.
            var result = await _periodicPageKeywordRepository.GetPageAggregatesAsync(input.SiteMappingId!.Value, input.Period, periodType, input.SearchText, input.SortBy, input.SortDesc, input.Page, input.ItemsPerPage, false, cancellationToken: cancellationToken);
            var (pages, pagination) = result;
            IEnumerable<PeriodicPagePositionProjected> positionData = Array.Empty<PeriodicPagePositionProjected>();

            if (hasGoogleSearchConsoleSettings)
            {
                var pageIds = pages.Select(x => x.GscPageId);

                var positions = await _periodicPageKeywordRepository.GetPagePositionsAsync(
                    input.SiteMappingId!.Value,
                    pageIds,
                    previousRange.FromDate,
                    currentRange.ToDate,
                    periodType,
                    cancellationToken);

                // Previous rows here are those ending on or before the previous range's end, and
                // the latest is chosen by EndDate instead of Date.
                var previousPositions = positions
                    .Where(x => x.EndDate <= previousRange.ToDate)
                    .GroupBy(x => x.GscPageId)
                    .Select(x => x.OrderByDescending(y => y.EndDate).FirstOrDefault())
                    .OfType<PeriodicPagePositionProjected>();

                positionData = positions.Where(x => x.StartDate >= currentRange.FromDate).Concat(previousPositions);
            }

            return new ListPageStatisticResponse
            {
                Data = pages.Select(pageAggregate => PageStatisticModelBuilder.Build(
                    pageAggregate,
                    positionData,
                    hasGoogleAnalyticSettings,
                    hasGoogleSearchConsoleSettings,
                    () => GetPageTitle(pageAggregate.Url))),
                Pagination = pagination
            };
        }
    }

    /// <summary>
    /// No position rows are fetched in either branch; Build always receives an empty position list.
    /// The periodic branch needs GscKeywordId, and `!.Value` throws when it is null.
    /// </summary>
    public async Task<ListPageStatisticByKeywordResponse> ListByKeywordAsync(ListPageStatisticByKeywordInput input, CancellationToken cancellationToken = default)
    {
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);
        var hasGoogleAnalyticSettings = siteMapping?.HasValidGoogleAnalyticsSettings(_options.GoogleServices.UseOAuth) ?? false;
        var hasGoogleSearchConsoleSettings = siteMapping?.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth) ?? false;
        var periodType = input.Period.GetPeriodType();

        if (periodType == GscPeriodType.Daily)
        {
            // The daily repository takes the whole input and reads keyword, period and sort
            // settings from it itself.
            var result = await _gscPageKeywordRepository.GetPageAggregatesByKeywordAsync(input, cancellationToken);
            return new ListPageStatisticByKeywordResponse
            {
                Data = result.Select(k => PageStatisticModelBuilder.Build(
                    k,
                    new List<GscPagePositionProjected>(),
                    hasGoogleAnalyticSettings,
                    hasGoogleSearchConsoleSettings,
                    () => GetPageTitle(k.Url)))
            };
        }
        else
        {
            var data = await _periodicPageKeywordRepository.GetPageAggregatesByKeywordAsync(input.SiteMappingId!.Value, input.Period, periodType, input.SortBy, input.SortDesc, input.GscKeywordId!.Value, cancellationToken);
            return new ListPageStatisticByKeywordResponse
            {
                Data = data.Select(pageAggregate => PageStatisticModelBuilder.Build(
                    pageAggregate,
                    new List<GscPagePositionProjected>(),
                    hasGoogleAnalyticSettings,
                    hasGoogleSearchConsoleSettings,
                    () => GetPageTitle(pageAggregate.Url)))
            };
        }
    }

    /// <summary>
    /// Title falls back to an empty string when the URL does not route to content or routing
    /// throws.
    /// </summary>
    public async Task<GetPageDetailResponse> GetDetailAsync(GetPageDetailInput input, CancellationToken cancellationToken = default)
    {
        var gscPage = await _pageRepository.GetByIdAsync(input.GscPageId!.Value, cancellationToken);
        if (gscPage == null)
        {
            return new GetPageDetailResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GscPageNotFound)
            };
        }

        return new GetPageDetailResponse
        {
            IsSuccess = true,
            Data = new PageDetail
            {
                GscPageId = input.GscPageId!.Value,
                Url = gscPage.Url,
                Title = GetPageTitle(gscPage.Url) ?? string.Empty
            }
        };
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Every Difference is current minus previous, except Position, which is previous minus
    /// current. For example, clicks 120 against 100 give 20, while position 8 against 5 gives 5 - 8
    /// = -3. Nullable decimal arithmetic makes any Difference null when either side is null.
    /// </summary>
    private static PageStatisticModel CreateStatisticSummary(Guid gscPageId, PageStatisticSummaryProjected summary, decimal? views, decimal? previousViews, IEnumerable<SummaryGraphRange> summaryGraphRanges)
    {
        var viewsModel = new DecimalNumberModel { Total = views, Previous = previousViews, Difference = views - previousViews };
        // Without Search Console data, only views, graph ranges and the page id are set, and
        // clicks, impressions, keywords, position and CTR keep their defaults.
        if (summary == null)
        {
            return new PageStatisticModel() { Views = viewsModel, GraphRanges = summaryGraphRanges, GscPageId = gscPageId };
        }

        // CTR is computed separately for each period from its own clicks and impressions, so the
        // CTR difference compares two ratios, not the raw counts.
        var ctr = GscHelpers.CalculateCtr(summary.Clicks, summary.Impressions);
        var previousCtr = GscHelpers.CalculateCtr(summary.PreviousClicks, summary.PreviousImpressions);

        return new PageStatisticModel()
        {
            GscPageId = gscPageId,
            Clicks = new DecimalNumberModel { Total = summary.Clicks, Previous = summary.PreviousClicks, Difference = summary.Clicks - (summary.PreviousClicks) },
            Impressions = new DecimalNumberModel { Total = summary.Impressions, Previous = summary.PreviousImpressions, Difference = summary.Impressions - (summary.PreviousImpressions) },
            Keywords = new DecimalNumberModel { Total = summary.Keywords, Previous = summary.PreviousKeywords, Difference = summary.Keywords - (summary.PreviousKeywords) },
            Position = new DecimalNumberModel { Total = summary.Position, Previous = summary.PreviousPosition, Difference = summary.PreviousPosition - (summary.Position) },
            Views = viewsModel,
            Ctr = new DecimalNumberModel { Total = ctr, Previous = previousCtr, Difference = ctr - previousCtr },
            GraphRanges = summaryGraphRanges,
        };
    }

    /// <summary>
    /// Routes the stored URL to CMS content and returns that content's Name, or null when nothing
    /// matches. Exceptions are logged and swallowed, so one bad URL yields a missing title instead
    /// of failing a whole list.
    /// </summary>
    private string GetPageTitle(string url)
    {
        try
        {
            return _urlResolver.Route(new UrlBuilder(url), ContextMode.Default)?.Name;
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to resolve url {url} to get page title. Exception: {ex}");
            return null;
        }
    }

    #endregion
}
