/*
 * Declares the reads, deletes and statistics queries for page-and-keyword search data that is
 * stored per period. Every call is scoped by a site mapping id, and most calls also take a
 * GscPeriodType. Results come back as whole entities, as projected summaries, or as one page of
 * aggregates paired with PaginationData. Date windows are given either as a start and end pair or
 * as a list of DateRange values. The basic operations come from IRepository of
 * GscPageKeywordPeriodic.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

public interface IGscPageKeywordPeriodicRepository : IRepository<GscPageKeywordPeriodic>
{
    /// <summary>
    /// This overload reads a single contiguous window. The overload below it accepts several
    /// DateRange windows in one call. In both, periodType is nullable.
    /// </summary>
    Task<List<GscPageKeywordPeriodic>> GetManyAsync(Guid siteMappingId, DateTime startDate, DateTime endDate, GscPeriodType? periodType, CancellationToken cancellationToken = default);
    Task<List<GscPageKeywordPeriodic>> GetManyAsync(Guid siteMappingId, List<DateRange> dateRanges, GscPeriodType? periodType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both date bounds and the period type are nullable. The result is a bool rather than a row
    /// count.
    /// </summary>
    Task<bool> DeleteManyAsync(Guid siteMappingId, DateTime? beforeDate, DateTime? afterDate, GscPeriodType? periodType, CancellationToken cancellationToken = default);
    Task<SearchMetricsSummaryProjected> GetSearchMetricsSummaryAsync(Guid siteMappingId, PeriodLength periodLength, GscPeriodType periodType, CancellationToken cancellationToken = default);
    Task<List<PeriodicKeywordCountProjected>> CountKeywordsAsync(Guid siteMappingId, Guid? gscPageId, DateTime startDate, DateTime endDate, GscPeriodType periodType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes two explicit windows, current and previous, so each projected keyword can carry a
    /// position from each window.
    /// </summary>
    Task<List<KeywordCurrentPreviousProjected>> GetKeywordPositionsCurrentPreviousAsync(Guid siteMappingId, DateTime currentFrom, DateTime currentTo, DateTime previousFrom, DateTime previousTo, CancellationToken cancellationToken = default);
    Task<List<KeywordPositionRangeProjected>> GetKeywordPositionsByRangesAsync(Guid siteMappingId, List<DateRange> ranges, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns one slice of aggregates together with PaginationData, chosen by page and
    /// itemsPerPage and ordered by the sortBy string and the sortDesc flag. The options parameter
    /// comes after the cancellation token and defaults to null, so callers usually pass it by name.
    /// </summary>
    Task<(List<GscKeywordAggregate> data, PaginationData pagination)> GetKeywordAggregatesAsync(DateRange currentRange, DateRange previousRange, GscPeriodType periodType, Guid siteMappingId, Guid? gscPageId, string? searchText, string sortBy, bool sortDesc, int page, int itemsPerPage, bool skipNullPositionDifference, CancellationToken cancellationToken = default, GscAggregateQueryOptions? options = null);
    /// <summary>
    /// Looks up one keyword on one page across the current and previous ranges. It returns null
    /// when nothing matches.
    /// </summary>
    Task<GscKeywordAggregate?> GetKeywordAggregateByPageAsync(DateRange currentRange, DateRange previousRange, GscPeriodType periodType, Guid siteMappingId, Guid gscPageId, string keyword, CancellationToken cancellationToken = default);
    Task<List<GscKeywordPositionPeriodicProjected>> GetKeywordPositionsAsync(Guid siteMappingId, IEnumerable<Guid> gscKeywordIds, DateTime fromDate, DateTime toDate, GscPeriodType periodType, CancellationToken cancellationToken);
    Task<List<GscKeywordPositionPeriodicProjected>> GetKeywordPositionsByPageAsync(Guid siteMappingId, Guid gscPageId, DateTime fromDate, DateTime toDate, GscPeriodType periodType, CancellationToken cancellationToken);
    Task<List<PeriodicStatisticProjected>> GetKeywordsSummaryByRangeAsync(Guid siteMappingId, DateTime currentFrom, DateTime currentTo, GscPeriodType periodType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the keyword aggregates, page aggregates take a PeriodLength instead of explicit
    /// current and previous DateRange values.
    /// </summary>
    Task<(List<GscPageAggregate> data, PaginationData pagination)> GetPageAggregatesAsync(Guid siteMappingId, PeriodLength period, GscPeriodType periodType, string? searchText, string sortBy, bool sortDesc, int page, int itemsPerPage, bool skipNullPositionDifference, CancellationToken cancellationToken = default, GscAggregateQueryOptions? options = null);
    Task<List<GscPageAggregate>> GetPageAggregatesByKeywordAsync(Guid siteMappingId, PeriodLength period, GscPeriodType periodType, string sortBy, bool sortDesc, Guid gscKeywordId, CancellationToken cancellationToken = default);
    Task<List<PeriodicPagePositionProjected>> GetPagePositionsAsync(Guid siteMappingId, IEnumerable<Guid> gscPageIds, DateTime fromDate, DateTime toDate, GscPeriodType periodType, CancellationToken cancellationToken);
    /// <summary>
    /// Here gscPageId comes after the four dates. The non-periodic repository puts it before them,
    /// so the two cannot be swapped without reordering the arguments.
    /// </summary>
    Task<PageStatisticSummaryProjected?> GetPageSummaryByPageAsync(Guid siteMappingId, DateTime currentFrom, DateTime currentTo, DateTime previousFrom, DateTime previousTo, GscPeriodType periodType, Guid gscPageId, CancellationToken cancellationToken);
    Task<List<PeriodicStatisticProjected>> GetPageMetricsAsync(Guid siteMappingId, Guid gscPageId, DateTime currentFrom, DateTime currentTo, GscPeriodType periodType, CancellationToken cancellationToken = default);
}
