/*
 * Answers keyword statistics requests for one keyword on a page, for all keywords of a site, or
 * for all keywords of a page, each comparing a current date range with a previous one. Every
 * public method first loads the site mapping and checks its search console settings. It then
 * derives both ranges and a period type from input.Period. A Day period reads daily rows keyed by
 * a single Date, and any other period reads the periodic repository, whose rows carry StartDate
 * and EndDate. Both paths fetch aggregates, then positions from the previous range's start to the
 * current range's end, and pass them to KeywordStatisticModelBuilder.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Keyword;

/// <summary>
/// Keeps no state between calls; every field is assigned once in the constructor and only read
/// afterwards.
/// </summary>
internal class KeywordStatisticService : IKeywordStatisticService
{
    /// <summary>
    /// Daily page-keyword rows, used only when the period type is Day.
    /// </summary>
    private readonly IGscPageKeywordRepository _gscPageKeywordRepository;
    private readonly ISiteMappingLoader _siteMappingLoader;
    /// <summary>
    /// Rows aggregated per period of the requested type, used for every period type other than Day.
    /// </summary>
    private readonly IGscPageKeywordPeriodicRepository _periodicPageKeywordRepository;
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Only GoogleServices.UseOAuth is read here, to decide which search console settings count as
    /// valid.
    /// </summary>
    private readonly DorvatixOptions _options;

    public KeywordStatisticService(
        IGscPageKeywordRepository gscPageKeywordRepository,
        ISiteMappingLoader siteMappingLoader,
        IGscPageKeywordPeriodicRepository periodicPageKeywordRepository,
        ILocalizationService localizationService,
        DorvatixOptions options)
    {
        _gscPageKeywordRepository = gscPageKeywordRepository;
        _siteMappingLoader = siteMappingLoader;
        _periodicPageKeywordRepository = periodicPageKeywordRepository;
        _localizationService = localizationService;
        _options = options;
    }

    /// <summary>
    /// Returns one keyword's aggregate and position history for one page, or a failed response with
    /// a localized message and an error code. Checks run in this order: mapping exists, search
    /// console connected, keyword non-empty, aggregate found. The first check that fails decides
    /// the error code.
    /// </summary>
    public async Task<GetKeywordStatisticByPageResponse> GetKeywordStatisticByPageAsync(
        GetKeywordStatisticByPageInput input,
        CancellationToken cancellationToken = default)
    {
        // SiteMappingId, and GscPageId further down, must have values, because Nullable.Value
        // throws InvalidOperationException when they are empty.
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);
        if (siteMapping is null)
            return FailedGetResponse(() => LocalizationResources.SeoManager.SiteMappingNotFound, "site_mapping_not_found");
        if (!siteMapping.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth))
            return FailedGetResponse(() => LocalizationResources.SeoManager.GscIsNotConnected, "gsc_not_connected");

        // Trimming means " seo " is looked up as "seo". A null or all-whitespace keyword fails
        // with keyword_required.
        var keyword = input.Keyword?.Trim();
        if (string.IsNullOrWhiteSpace(keyword))
            return FailedGetResponse(() => LocalizationResources.SeoManager.KeywordIsRequired, "keyword_required");

        // Both ranges come from the same Period, and the period type chooses which repository is
        // queried below.
        var (previousRange, currentRange) = GscHelpers.GetDateRangesFromPeriodLength(input.Period);
        var periodType = input.Period.GetPeriodType();

        if (periodType == GscPeriodType.Daily)
        {
            var keywordAggregate = await _gscPageKeywordRepository.GetKeywordAggregateByPageAsync(
                currentRange, previousRange, input.SiteMappingId!.Value, input.GscPageId!.Value, keyword, cancellationToken);

            // An unmatched keyword stops here, before any position query runs.
            if (keywordAggregate is null)
                return FailedGetResponse(() => LocalizationResources.SeoManager.GscKeywordNotFound, "gsc_keyword_not_found");

            // Positions for the whole page are fetched across both ranges and then narrowed in
            // memory to the single keyword id that the aggregate query found.
            var keywordPositionData = (await _gscPageKeywordRepository.GetKeywordPositionsByPageAsync(
                    input.SiteMappingId!.Value, input.GscPageId!.Value, previousRange.FromDate, currentRange.ToDate,
                    cancellationToken))
                .Where(x => x.GscKeywordId == keywordAggregate.GscKeywordId);

            // Picks the newest daily row dated on or before the previous range's end, or null when
            // the keyword has no such row.
            var lastPositionBefore = keywordPositionData
                .Where(x => x.Date <= previousRange.ToDate)
                .OrderByDescending(x => x.Date)
                .FirstOrDefault();

            // Current-range rows plus that one earlier row, so the builder receives a point from
            // before the current range as well.
            var positionData = keywordPositionData
                .Where(x => x.Date >= currentRange.FromDate)
                .Concat(new[] { lastPositionBefore! });

            return new GetKeywordStatisticByPageResponse
            {
                Data = KeywordStatisticModelBuilder.Build(keywordAggregate, positionData)
            };
        }
        else
        {
            // Same flow as the Day branch, but periodType is passed so the repository returns rows
            // of that period length.
            var keywordAggregate = await _periodicPageKeywordRepository.GetKeywordAggregateByPageAsync(
                currentRange, previousRange, periodType, input.SiteMappingId!.Value, input.GscPageId!.Value,
                keyword, cancellationToken);

            if (keywordAggregate is null)
                return FailedGetResponse(() => LocalizationResources.SeoManager.GscKeywordNotFound, "gsc_keyword_not_found");

            var keywordPositionData = (await _periodicPageKeywordRepository.GetKeywordPositionsByPageAsync(
                    input.SiteMappingId!.Value, input.GscPageId!.Value, previousRange.FromDate,
                    currentRange.ToDate, periodType, cancellationToken))
                .Where(x => x.GscKeywordId == keywordAggregate.GscKeywordId);

            // Periodic rows are compared by EndDate here and by StartDate below, so a period that
            // starts in the previous range and ends in the current one lands in neither set. For
            // example, if the previous range ends on the 14th and the current starts on the 15th,
            // a period from the 10th to the 16th is dropped by both filters.
            var lastPositionBefore = keywordPositionData
                .Where(x => x.EndDate <= previousRange.ToDate)
                .OrderByDescending(x => x.EndDate)
                .FirstOrDefault();

            var positionData = keywordPositionData
                .Where(x => x.StartDate >= currentRange.FromDate)
                .Concat(new[] { lastPositionBefore! });

            return new GetKeywordStatisticByPageResponse
            {
                Data = KeywordStatisticModelBuilder.Build(keywordAggregate, positionData)
            };
        }
    }

    /// <summary>
    /// Builds the failure shape used by GetKeywordStatisticByPageAsync: IsSuccess is false and Data
    /// is left unset. The selector reaches Translate as an expression rather than as a string
    /// already read.
    /// </summary>
    private GetKeywordStatisticByPageResponse FailedGetResponse(
        System.Linq.Expressions.Expression<System.Func<string>> messageSelector,
        string errorCode) => new()
    {
        IsSuccess = false,
        Message = _localizationService.Translate(messageSelector),
        ErrorCode = errorCode
    };

    /// <summary>
    /// Lists paged keyword aggregates across the whole site. Unlike the single-keyword method, a
    /// missing mapping or unconnected search console yields an empty Data list with no Pagination
    /// and no error message.
    /// </summary>
    public async Task<ListKeywordStatisticResponse> ListKeywordStatisticAsync(
        ListKeywordStatisticInput input,
        CancellationToken cancellationToken = default)
    {
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);
        if (siteMapping is null || !siteMapping.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth))
            return new ListKeywordStatisticResponse { Data = [] };

        var (previousRange, currentRange) = GscHelpers.GetDateRangesFromPeriodLength(input.Period);
        var periodType = input.Period.GetPeriodType();

        if (periodType == GscPeriodType.Daily)
        {
            // Passing null as the page id asks for keywords over every page of the site. Sorting,
            // search and paging are done by the repository, so only one page of keywords comes
            // back.
            var (keywords, pagination) = await _gscPageKeywordRepository.GetKeywordAggregatesAsync(
                currentRange, previousRange, input.SiteMappingId!.Value, null, input.SearchText, input.SortBy, input.SortDesc,
                input.Page, input.ItemsPerPage, cancellationToken: cancellationToken);

            // Positions are fetched only for the keyword ids on the returned page of results.
            var positions = await _gscPageKeywordRepository.GetKeywordPositionsAsync(
                input.SiteMappingId!.Value, keywords.Select(x => x.GscKeywordId), previousRange.FromDate, currentRange.ToDate, cancellationToken);

            // GroupBy never yields an empty group, so FirstOrDefault always returns a row here.
            // The result is each keyword's newest row on or before the previous range's end.
            var lastPositionsBefore = positions
                .Where(x => x.Date <= previousRange.ToDate)
                .GroupBy(x => x.GscKeywordId)
                .Select(x => x.OrderByDescending(y => y.Date).FirstOrDefault()!);

            // This one combined sequence, covering every returned keyword, is handed unchanged to
            // each Build call.
            var positionData = positions.Where(x => x.Date >= currentRange.FromDate).Concat(lastPositionsBefore);

            return new ListKeywordStatisticResponse
            {
                Data = keywords.Select(k => KeywordStatisticModelBuilder.Build(k, positionData)),
                Pagination = pagination
            };
        }
        else
        {
            // Periodic counterpart of the Day query, again with a null page id for site-wide
            // results.
            var (keywords, pagination) = await _periodicPageKeywordRepository.GetKeywordAggregatesAsync(
                currentRange, previousRange, periodType, input.SiteMappingId!.Value, null, input.SearchText, input.SortBy,
                input.SortDesc, input.Page, input.ItemsPerPage, false, cancellationToken: cancellationToken);

            var positions = await _periodicPageKeywordRepository.GetKeywordPositionsAsync(
                input.SiteMappingId!.Value, keywords.Select(x => x.GscKeywordId),
                previousRange.FromDate, currentRange.ToDate, periodType, cancellationToken);

            // As in the single-keyword method, EndDate bounds the previous side and StartDate the
            // current side.
            var lastPositionsBefore = positions
                .Where(x => x.EndDate <= previousRange.ToDate)
                .GroupBy(x => x.GscKeywordId)
                .Select(x => x.OrderByDescending(y => y.EndDate).FirstOrDefault()!);

            var positionData = positions.Where(x => x.StartDate >= currentRange.FromDate).Concat(lastPositionsBefore);

            return new ListKeywordStatisticResponse
            {
                Data = keywords.Select(k => KeywordStatisticModelBuilder.Build(k, positionData)),
                Pagination = pagination
            };
        }
    }

    /// <summary>
    /// Lists paged keyword aggregates for one page. Like the site-wide list, it returns an empty
    /// Data list when the mapping is missing or search console is not connected.
    /// </summary>
    public async Task<ListKeywordStatisticByPageResponse> ListKeywordStatisticByPageAsync(
        ListKeywordStatisticByPageInput input,
        CancellationToken cancellationToken = default)
    {
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);
        if (siteMapping is null || !siteMapping.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth))
            return new ListKeywordStatisticByPageResponse { Data = [] };

        var (previousRange, currentRange) = GscHelpers.GetDateRangesFromPeriodLength(input.Period);
        var periodType = input.Period.GetPeriodType();

        if (periodType == GscPeriodType.Daily)
        {
            var (keywords, pagination) = await _gscPageKeywordRepository.GetKeywordAggregatesAsync(
                currentRange, previousRange, input.SiteMappingId!.Value, input.GscPageId, input.SearchText, input.SortBy,
                input.SortDesc, input.Page, input.ItemsPerPage, cancellationToken: cancellationToken);

            // Unlike the site-wide list, positions are fetched for every keyword on the page and
            // not only those on the returned page of results, and Build receives all of them.
            var positions = await _gscPageKeywordRepository.GetKeywordPositionsByPageAsync(
                input.SiteMappingId!.Value, input.GscPageId!.Value, previousRange.FromDate, currentRange.ToDate, cancellationToken);

            // Each keyword's newest daily row on or before the previous range's end; groups are
            // never empty, so no element here is null.
            var lastPositionsBefore = positions
                .Where(x => x.Date <= previousRange.ToDate)
                .GroupBy(x => x.GscKeywordId)
                .Select(x => x.OrderByDescending(y => y.Date).FirstOrDefault()!);

            var positionData = positions.Where(x => x.Date >= currentRange.FromDate).Concat(lastPositionsBefore);

            return new ListKeywordStatisticByPageResponse
            {
                Data = keywords.Select(k => KeywordStatisticModelBuilder.Build(k, positionData)),
                Pagination = pagination
            };
        }
        else
        {
            var (keywords, pagination) = await _periodicPageKeywordRepository.GetKeywordAggregatesAsync(
                currentRange, previousRange, periodType, input.SiteMappingId!.Value, input.GscPageId!.Value,
                input.SearchText, input.SortBy, input.SortDesc,
                input.Page, input.ItemsPerPage, false, cancellationToken: cancellationToken);

            // Periodic positions for the page over both ranges, again not limited to the returned
            // keywords.
            var positions = await _periodicPageKeywordRepository.GetKeywordPositionsByPageAsync(
                input.SiteMappingId!.Value, input.GscPageId!.Value, previousRange.FromDate,
                currentRange.ToDate, periodType, cancellationToken);

            // Same grouping as the Day branch, keyed on EndDate for the previous side, while the
            // current side below is filtered by StartDate.
            var lastPositionsBefore = positions
                .Where(x => x.EndDate <= previousRange.ToDate)
                .GroupBy(x => x.GscKeywordId)
                .Select(x => x.OrderByDescending(y => y.EndDate).FirstOrDefault()!);

            var positionData = positions.Where(x => x.StartDate >= currentRange.FromDate).Concat(lastPositionsBefore);

            return new ListKeywordStatisticByPageResponse
            {
                Data = keywords.Select(k => KeywordStatisticModelBuilder.Build(k, positionData)),
                Pagination = pagination
            };
        }
    }
}
