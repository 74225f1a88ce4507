/*
 * Builds two search-keyword dashboard views for a site mapping: counts of keywords per
 * average-position band for the current and previous period with a per-range graph, and a short
 * list of keywords whose chosen metric changed most. Both public methods first check the mapping's
 * Google Search Console settings and return an empty model when they are missing or invalid. The
 * period type picks the data source: daily periods read the per-day keyword repository, every
 * other type the periodic repository, and every query in one call uses the same source. The
 * trending path works in two steps, first choosing keywords by aggregate difference, then loading
 * position rows for just those keywords to build each item.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

internal class SeoDashboardKeywordService : ISeoDashboardKeywordService
{
    private readonly ISiteMappingLoader _siteMappingLoader;
    private readonly IGscPageKeywordRepository _gscPageKeywordRepository;
    private readonly IGscPageKeywordPeriodicRepository _periodicPageKeywordRepository;
    private readonly DorvatixOptions _options;
    /// <summary>
    /// Serves both as the page size of the trending list and as the upper bound of the second
    /// position band, so changing it alters both.
    /// </summary>
    private const int _topKeywordsCount = 10;

    public SeoDashboardKeywordService(
        ISiteMappingLoader siteMappingLoader,
        IGscPageKeywordRepository gscPageKeywordRepository,
        IGscPageKeywordPeriodicRepository periodicPageKeywordRepository,
        DorvatixOptions options)
    {
        _siteMappingLoader = siteMappingLoader;
        _gscPageKeywordRepository = gscPageKeywordRepository;
        _periodicPageKeywordRepository = periodicPageKeywordRepository;
        _options = options;
    }

    public async Task<GetKeywordPositionsResponse> GetKeywordPositionsAsync(
        GetKeywordPositionsInput input,
        CancellationToken cancellationToken = default)
    {
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);
        // The != true test treats a missing mapping and invalid settings alike, returning an empty
        // model instead of throwing.
        if (siteMapping?.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth) != true)
        {
            return new GetKeywordPositionsResponse
            {
                Data = new KeywordPositionsModel()
            };
        }

        // The graph ranges are computed from the current range's end date with its time part
        // dropped, so the graph and the totals are anchored on the same last day.
        var (previousRange, currentRange) = input.Period.GetDateRangesFromPeriodLength();
        var ranges = DateTimeHelper.GetGraphRangesFromPeriodLength(currentRange.ToDate.Date, input.Period);
        var periodType = input.Period.GetPeriodType();

        Task<List<KeywordPositionRangeProjected>> rangeDataTask;
        Task<List<KeywordCurrentPreviousProjected>> combinedTask;

        // Daily periods read day-level rows; any other period type reads rows already grouped by
        // period from the periodic repository.
        if (periodType == GscPeriodType.Daily)
        {
            rangeDataTask = _gscPageKeywordRepository.GetKeywordPositionsByRangesAsync(
                input.SiteMappingId!.Value, ranges, cancellationToken);
            combinedTask = _gscPageKeywordRepository.GetKeywordPositionsCurrentPreviousAsync(
                input.SiteMappingId!.Value, currentRange.FromDate, currentRange.ToDate,
                previousRange.FromDate, previousRange.ToDate, cancellationToken);
        }
        else
        {
            rangeDataTask = _periodicPageKeywordRepository.GetKeywordPositionsByRangesAsync(
                input.SiteMappingId!.Value, ranges, cancellationToken);
            combinedTask = _periodicPageKeywordRepository.GetKeywordPositionsCurrentPreviousAsync(
                input.SiteMappingId!.Value, currentRange.FromDate, currentRange.ToDate,
                previousRange.FromDate, previousRange.ToDate, cancellationToken);
        }

        // Both queries are started before either is awaited so they run concurrently; the awaits
        // that follow only unwrap finished results.
        await Task.WhenAll(rangeDataTask, combinedTask);

        var rangeData = await rangeDataTask;
        var combinedData = await combinedTask;

        // Keywords without a current average are left out, so a keyword that ranked only in the
        // previous period is counted on the previous side alone. These queries are lazy and are
        // enumerated once inside CreateKeywordStatisticOverview.
        var averageKeywordPositions = combinedData
            .Where(x => x.CurrentAvgPosition.HasValue)
            .Select(x => new AveragePositionKeywordProjected
            {
                GscKeywordId = x.GscKeywordId,
                AveragePosition = x.CurrentAvgPosition!.Value
            });

        var previousAverageKeywordPositions = combinedData
            .Where(x => x.PreviousAvgPosition.HasValue)
            .Select(x => new AveragePositionKeywordProjected
            {
                GscKeywordId = x.GscKeywordId,
                AveragePosition = x.PreviousAvgPosition!.Value
            });

        var positionGraph = ranges.Select(range =>
        {
            // A row belongs to a graph range only when both its dates match exactly. Bands do not
            // overlap: 3 goes to Top3, 3.5 and 10 to Top10, 10.2 to Top50, and anything above 100
            // is not counted.
            var matching = rangeData.Where(x => x.FromDate == range.FromDate && x.ToDate == range.ToDate);
            return new KeywordPositionsModel.PositionTopsGraphRange
            {
                From = range.FromDate,
                To = range.ToDate,
                Top3 = matching.Count(x => x.AvgPosition <= 3),
                Top10 = matching.Count(x => x.AvgPosition > 3 && x.AvgPosition <= _topKeywordsCount),
                Top50 = matching.Count(x => x.AvgPosition > _topKeywordsCount && x.AvgPosition <= 50),
                Top100 = matching.Count(x => x.AvgPosition > 50 && x.AvgPosition <= 100)
            };
        }).ToList();

        return new GetKeywordPositionsResponse
        {
            Data = CreateKeywordStatisticOverview(
                averageKeywordPositions,
                previousAverageKeywordPositions,
                positionGraph)
        };
    }

    /// <summary>
    /// Turns the current and previous average positions into per-band totals with differences, and
    /// attaches the graph built by the caller unchanged.
    /// </summary>
    private static KeywordPositionsModel CreateKeywordStatisticOverview(
        IEnumerable<AveragePositionKeywordProjected> averagePositionsSnapshots,
        IEnumerable<AveragePositionKeywordProjected> previousAveragePositionsSnapshots,
        IEnumerable<KeywordPositionsModel.PositionTopsGraphRange> positionGraph)
    {
        (int top3, int top10, int top50, int top100) Count(IEnumerable<AveragePositionKeywordProjected> source)
        {
            // The else-if chain puts each keyword in one band only, with the same boundaries as
            // the graph: 2.7 counts as top 3, 7 as top 10, 42 as top 50, and 101 in none.
            int t3 = 0, t10 = 0, t50 = 0, t100 = 0;
            foreach (var s in source)
            {
                var pos = s.AveragePosition;
                if (pos <= 3) t3++;
                else if (pos <= _topKeywordsCount) t10++;
                else if (pos <= 50) t50++;
                else if (pos <= 100) t100++;
            }
            return (t3, t10, t50, t100);
        }

        // Difference is current minus previous, e.g. 12 now and 9 before gives 3; a drop yields a
        // negative value.
        IntegerNumberModel CreateModel(int total, int previous) => new()
        {
            Total = total,
            Previous = previous,
            Difference = total - previous
        };

        var totals = Count(averagePositionsSnapshots);
        var previousTotals = Count(previousAveragePositionsSnapshots);

        return new KeywordPositionsModel
        {
            TopKeywords = new KeywordPositionsModel.TopKeywordsModel
            {
                Top3 = CreateModel(totals.top3, previousTotals.top3),
                Top10 = CreateModel(totals.top10, previousTotals.top10),
                Top50 = CreateModel(totals.top50, previousTotals.top50),
                Top100 = CreateModel(totals.top100, previousTotals.top100)
            },
            PositionGraph = positionGraph
        };
    }

    public async Task<GetTrendingKeywordsResponse> GetTopTrendingKeywordsAsync(
        GetTrendingKeywordsInput input,
        CancellationToken cancellationToken = default)
    {
        // Same guard as the positions view: no usable Search Console settings yields an empty
        // keyword list.
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);
        if (siteMapping?.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth) != true)
        {
            return new GetTrendingKeywordsResponse()
            {
                Data = new TopTrendingKeywords()
            };
        }

        var (previousRange, currentRange) = input.Period.GetDateRangesFromPeriodLength();
        var periodType = input.Period.GetPeriodType();
        // Keywords are chosen first; their ids then limit the position query below.
        var topKeywords = await GetTopKeywordsAsync(
            currentRange: currentRange,
            previousRange: previousRange,
            periodType: periodType,
            siteMappingId: input.SiteMappingId!.Value,
            metricType: input.MetricType!.Value,
            trendDirection: input.TrendDirection!.Value,
            cancellationToken: cancellationToken);

        if (periodType == GscPeriodType.Daily)
        {
            // One query covers both periods, from the previous range's start to the current
            // range's end.
            var positionsAll = await _gscPageKeywordRepository.GetKeywordPositionsAsync(
                siteMappingId: input.SiteMappingId!.Value,
                gscKeywordIds: topKeywords.Select(x => x.GscKeywordId).Concat(topKeywords.Select(x => x.GscKeywordId)).Distinct(),
                fromDate: previousRange.FromDate,
                toDate: currentRange.ToDate,
                cancellationToken: cancellationToken);

            // Of the previous period only the latest row per keyword is kept, e.g. rows dated the
            // 3rd and the 7th leave the 7th, so each keyword carries one previous point beside all
            // of its current rows.
            var prevDataTakes = positionsAll
                .Where(x => x.Date <= previousRange.ToDate)
                .GroupBy(x => x.GscKeywordId)
                .Select(x => x.OrderByDescending(y => y.Date).FirstOrDefault());

            // Current rows are those on or after the current start; rows falling between the two
            // ranges are dropped.
            var positionData = positionsAll.Where(x => x.Date >= currentRange.FromDate).Concat(prevDataTakes);

            // Keywords stays a lazy projection, so Build runs for each keyword only when the list
            // is enumerated, and each call receives the whole combined row set.
            return new GetTrendingKeywordsResponse
            {
                Data = new TopTrendingKeywords
                {
                    Keywords = topKeywords.Select(x => KeywordStatisticModelBuilder.Build(x, positionData))
                }
            };
        }
        else
        {
            var periodPositionsAll = await _periodicPageKeywordRepository.GetKeywordPositionsAsync(
                siteMappingId: input.SiteMappingId!.Value,
                gscKeywordIds: topKeywords.Select(x => x.GscKeywordId).Concat(topKeywords.Select(x => x.GscKeywordId)).Distinct(),
                fromDate: previousRange.FromDate,
                toDate: currentRange.ToDate,
                periodType: periodType,
                cancellationToken: cancellationToken);

            // Periodic rows span several days, so the previous cutoff uses EndDate and the current
            // filter uses StartDate; a row that straddles the boundary falls in neither set.
            var prevDataTakes = periodPositionsAll
                .Where(x => x.EndDate <= previousRange.ToDate)
                .GroupBy(x => x.GscKeywordId)
                .Select(x => x.OrderByDescending(y => y.EndDate).FirstOrDefault());

            var positionData = periodPositionsAll.Where(x => x.StartDate >= currentRange.FromDate).Concat(prevDataTakes);

            return new GetTrendingKeywordsResponse
            {
                Data = new TopTrendingKeywords
                {
                    Keywords = topKeywords.Select(x => KeywordStatisticModelBuilder.Build(x, positionData))
                }
            };
        }
    }

    /// <summary>
    /// Asks the matching repository for the first page of ten keyword aggregates, sorted by the
    /// difference of the chosen metric between the two ranges, with no page or search-word filter.
    /// </summary>
    private async Task<List<GscKeywordAggregate>> GetTopKeywordsAsync(
        DateRange currentRange,
        DateRange previousRange,
        GscPeriodType periodType,
        Guid siteMappingId,
        MetricType metricType,
        TrendDirection trendDirection,
        CancellationToken cancellationToken)
    {
        // nameof ties each metric to its difference property on GscKeywordAggregate, so renaming
        // that property keeps the sort name in step.
        string? sortPropertyName = null;

        switch (metricType)
        {
            case MetricType.Clicks:
                sortPropertyName = nameof(GscKeywordAggregate.ClicksDifference);
                break;
            case MetricType.Impressions:
                sortPropertyName = nameof(GscKeywordAggregate.ImpressionsDifference);
                break;
            case MetricType.CTR:
                sortPropertyName = nameof(GscKeywordAggregate.CtrDifference);
                break;
            case MetricType.AveragePosition:
                sortPropertyName = nameof(GscKeywordAggregate.PositionDifference);
                break;
        }

        var isIncreasing = trendDirection == TrendDirection.Increasing;
        List<GscKeywordAggregate> topKeywords;

        if (periodType == GscPeriodType.Daily)
        {
            var response = await _gscPageKeywordRepository.GetKeywordAggregatesAsync(
                        currentRange: currentRange,
                        previousRange: previousRange,
                        siteMappingId: siteMappingId,
                        gscPageId: null,
                        searchText: null,
                        sortBy: sortPropertyName!,
                        sortDesc: !isIncreasing,
                        page: 1,
                        itemsPerPage: _topKeywordsCount,
                        skipNullPositionDifference: true,
                        cancellationToken: cancellationToken);

            topKeywords = response.data;
        }
        else
        {
            var response = await _periodicPageKeywordRepository.GetKeywordAggregatesAsync(
                        currentRange: currentRange,
                        previousRange: previousRange,
                        periodType: periodType,
                        siteMappingId: siteMappingId,
                        gscPageId: null,
                        searchText: null,
                        sortBy: sortPropertyName!,
                        sortDesc: !isIncreasing,
                        page: 1,
                        itemsPerPage: _topKeywordsCount,
                        skipNullPositionDifference: true,
                        cancellationToken: cancellationToken);

            topKeywords = response.data;
        }
        return topKeywords;
    }
}
