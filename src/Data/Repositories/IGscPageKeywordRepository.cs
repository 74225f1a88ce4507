/*
 * Declares the same family of search statistic queries as the periodic contract, but over
 * GscPageKeyword rows that carry no GscPeriodType. Callers therefore select data only by site
 * mapping and by dates or ranges. Results use the non-periodic projections, such as
 * KeywordCountProjected, StatisticProjected and GscKeywordPositionProjected. Paged queries return
 * data together with PaginationData.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Page;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

public interface IGscPageKeywordRepository : IRepository<GscPageKeyword>
{
    /// <summary>
    /// Takes a list of individual dates rather than a start and end pair.
    /// </summary>
    Task<List<GscPageKeyword>> GetManyAsync(Guid siteMappingId, List<DateTime> dates, CancellationToken cancellationToken = default);
    Task<bool> DeleteManyAsync(Guid siteMappingId, DateTime? beforeDate, DateTime? afterDate, CancellationToken cancellationToken = default);
    Task<SearchMetricsSummaryProjected> GetSearchMetricsSummaryAsync(Guid siteMappingId, PeriodLength period, CancellationToken cancellationToken);
    /// <summary>
    /// Takes a list of DateRange values where the periodic contract uses one start and end pair.
    /// </summary>
    Task<List<KeywordCountProjected>> CountKeywordsAsync(Guid siteMappingId, Guid? gscPageId, List<DateRange> ranges, CancellationToken cancellationToken = default);
    Task<List<KeywordPositionRangeProjected>> GetKeywordPositionsByRangesAsync(Guid siteMappingId, List<DateRange> ranges, CancellationToken cancellationToken = default);
    Task<List<KeywordCurrentPreviousProjected>> GetKeywordPositionsCurrentPreviousAsync(Guid siteMappingId, DateTime currentFrom, DateTime currentTo, DateTime previousFrom, DateTime previousTo, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the periodic version, skipNullPositionDifference defaults to false here, so callers
    /// may omit it.
    /// </summary>
    Task<(List<GscKeywordAggregate> data, PaginationData pagination)> GetKeywordAggregatesAsync(DateRange currentRange, DateRange previousRange, Guid siteMappingId, Guid? gscPageId, string? searchText, string sortBy, bool sortDesc, int page, int itemsPerPage, bool skipNullPositionDifference = false, CancellationToken cancellationToken = default, GscAggregateQueryOptions? options = null);
    Task<GscKeywordAggregate?> GetKeywordAggregateByPageAsync(DateRange currentRange, DateRange previousRange, Guid siteMappingId, Guid gscPageId, string keyword, CancellationToken cancellationToken = default);
    Task<List<StatisticProjected>> GetKeywordsSummaryByRangeAsync(Guid siteMappingId, DateTime currentFrom, DateTime currentTo, CancellationToken cancellationToken);
    Task<List<GscKeywordPositionProjected>> GetKeywordPositionsAsync(Guid siteMappingId, IEnumerable<Guid> gscKeywordIds, DateTime fromDate, DateTime toDate, CancellationToken cancellationToken);
    Task<List<GscKeywordPositionProjected>> GetKeywordPositionsByPageAsync(Guid siteMappingId, Guid gscPageId, DateTime fromDate, DateTime toDate, CancellationToken cancellationToken);
    Task<(List<GscPageAggregate> data, PaginationData pagination)> GetPageAggregatesAsync(Guid siteMappingId, PeriodLength period, string? searchText, string sortBy, bool sortDesc, int page, int itemsPerPage, bool skipNullPositionDifference, CancellationToken cancellationToken = default, GscAggregateQueryOptions options = null);
    /// <summary>
    /// All arguments travel in a single ListPageStatisticByKeywordInput object instead of separate
    /// parameters.
    /// </summary>
    Task<List<GscPageAggregate>> GetPageAggregatesByKeywordAsync(ListPageStatisticByKeywordInput input, CancellationToken cancellationToken = default);
    Task<List<GscPagePositionProjected>> GetPagePositionsAsync(Guid siteMappingId, IEnumerable<Guid> gscPageIds, DateTime fromDate, DateTime toDate, CancellationToken cancellationToken);
    /// <summary>
    /// gscPageId comes before the date arguments here, which is the reverse of the periodic
    /// repository's order.
    /// </summary>
    Task<PageStatisticSummaryProjected?> GetPageSummaryByPageAsync(Guid siteMappingId, Guid gscPageId, DateTime currentFrom, DateTime currentTo, DateTime previousFrom, DateTime previousTo, CancellationToken cancellationToken);
    Task<List<StatisticProjected>> GetPageMetricsAsync(Guid siteMappingId, Guid gscPageId, DateTime currentFrom, DateTime currentTo, CancellationToken cancellationToken);
}
