/*
 * Answers query_gsc from the already-synced Search Console rows of the chat site's mapping. It
 * checks every argument, turns the period into a date range and granularity (presets end on the
 * last complete day, week or month; custom ranges must be whole buckets), reads the periodic rows
 * of that range (and of the equal-length previous range when comparing), groups them by page URL
 * or search query, sums clicks and impressions, applies the filters, sorts and cuts to the limit.
 * Coverage reports how many of the range's buckets have synced data.
 */
using System.Globalization;
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Logging;
using static Dorvatix.CMS.AiAssistant.Chat.Tool.Gsc.GscChatConstants;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Gsc;

/// <summary>
/// Every call validates its arguments first, then reads the repositories and returns a JSON string;
/// no state is kept between calls.
/// </summary>
internal sealed class GscChatQueryService(
    ISiteMappingLoader siteMappingLoader,
    IGscPageKeywordPeriodicRepository periodicRepository,
    IGscPageRepository pageRepository,
    IGscKeywordRepository keywordRepository)
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(GscChatQueryService));

    /// <summary>
    /// Web defaults give camelCase names, and relaxed escaping leaves URLs and non-ASCII search
    /// queries unescaped in the result.
    /// </summary>
    private static readonly JsonSerializerOptions ResultOptions = new(JsonSerializerDefaults.Web) { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>
    /// The reference date can be replaced at construction; the default is the current UTC date at
    /// midnight, so every preset is computed in UTC.
    /// </summary>
    internal Func<DateTime> Today { get; init; } = () => DateTime.UtcNow.Date;

    public async Task<string> ExecuteAsync(Guid siteDefinitionId, JsonElement arguments, CancellationToken cancellationToken)
    {
        // Argument and range checks run before the try block and touch no data, so a bad request
        // never reaches a repository.
        if (!TryParse(arguments, out var query))
            return Error(ErrorCodes.InvalidArguments);

        var rangeError = TryResolveRange(query, Today(), out var range);
        if (rangeError is not null)
            return Error(rangeError);

        try
        {
            var mapping = await FindMappingAsync(siteMappingLoader, siteDefinitionId);
            if (mapping is null)
                return Error(ErrorCodes.GscNotConnected);

            // When comparing, a single read spans from the previous start to the current end; the
            // two ranges are split again below.
            var from = range.PreviousStart ?? range.Start;
            // Page rows are those with no keyword id and query rows those with one, so each
            // dimension sums only its own kind of row.
            var rows = (await periodicRepository.GetManyAsync(mapping.Id, from, range.End, range.PeriodType, cancellationToken))
                .Where(row => query.Dimension == PageDimension ? row.GscKeywordId is null : row.GscKeywordId is not null)
                .ToList();
            // Only rows lying wholly inside the current range count as current. Missing previous
            // data is not an error; those groups then show zero previous values.
            var currentRows = rows.Where(row => row.StartDate >= range.Start && row.EndDate <= range.End).ToList();
            if (currentRows.Count == 0)
                return Error(ErrorCodes.GscDataNotSynced);

            // Maps ids to the page URL or keyword text used as each group's key; ToDictionary
            // throws on a duplicate id, which ends as QueryFailed.
            var names = query.Dimension == PageDimension
                ? (await pageRepository.GetManyAsync(mapping.Id, cancellationToken)).ToDictionary(page => page.Id, page => page.Url)
                : (await keywordRepository.GetManyAsync(mapping.Id, cancellationToken)).ToDictionary(keyword => keyword.Id, keyword => keyword.Keyword);
            // Since the read starts at PreviousStart, every row before Start belongs to the
            // previous range.
            var previousRows = range.PreviousStart is null ? [] : rows.Where(row => row.StartDate < range.Start).ToList();

            // Filters run after aggregation, so click, impression and CTR limits test each group's
            // summed totals, not single synced rows.
            var groups = Aggregate(currentRows, previousRows, query.Dimension == PageDimension, names, query.CompareToPrevious)
                .Where(group => Matches(group, query))
                .ToList();
            var sorted = Sort(groups, query.SortBy, query.SortDescending).ToList();
            // Coverage compares expected buckets with distinct synced start dates: a 7-day preset
            // with 5 synced days gives missingPeriodCount 2 and coverageComplete false.
            var expectedBuckets = CountBuckets(range.Start, range.End, range.PeriodType);
            var syncedBuckets = currentRows.Select(row => row.StartDate.Date).Distinct().Count();

            // Totals and matchingGroups cover every matching group, not only the first Limit rows
            // that are returned; truncated is true when the groups exceed Limit.
            return JsonSerializer.Serialize(new
            {
                status = "success",
                errorCode = (string?)null,
                queriedAtUtc = DateTime.UtcNow,
                queryScope = new
                {
                    query.Period, query.Granularity, query.SortBy, query.SortDescending, query.Limit, query.PageUrlContains, query.QueryContains, query.CompareToPrevious,
                    query.MinimumClicks, query.MaximumClicks, query.MinimumImpressions, query.MaximumImpressions, query.ClicksEqual, query.MinimumCtr, query.MaximumCtr
                },
                dimension = query.Dimension,
                startDate = range.Start.ToString(DateFormat, CultureInfo.InvariantCulture),
                endDate = range.End.ToString(DateFormat, CultureInfo.InvariantCulture),
                previousStartDate = range.PreviousStart?.ToString(DateFormat, CultureInfo.InvariantCulture),
                previousEndDate = range.PreviousEnd?.ToString(DateFormat, CultureInfo.InvariantCulture),
                comparisonRequested = query.CompareToPrevious,
                coverageComplete = syncedBuckets >= expectedBuckets,
                missingPeriodCount = Math.Max(0, expectedBuckets - syncedBuckets),
                truncated = sorted.Count > query.Limit,
                matchingGroups = sorted.Count,
                totalClicks = sorted.Sum(group => group.Clicks),
                totalImpressions = sorted.Sum(group => group.Impressions),
                totalPreviousClicks = query.CompareToPrevious ? sorted.Sum(group => group.PreviousClicks ?? 0) : (long?)null,
                totalPreviousImpressions = query.CompareToPrevious ? sorted.Sum(group => group.PreviousImpressions ?? 0) : (long?)null,
                rows = sorted.Take(query.Limit)
            }, ResultOptions);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Error("query_gsc failed.", exception);
            return Error(ErrorCodes.QueryFailed);
        }
    }

    /// <summary>
    /// Loads every mapping and takes the first for this site with a non-blank Search Console URL;
    /// GscCapacityService uses it too.
    /// </summary>
    internal static async Task<SiteMapping?> FindMappingAsync(ISiteMappingLoader loader, Guid siteDefinitionId)
        => (await loader.ListAsync()).FirstOrDefault(mapping => mapping.SiteDefinitionId == siteDefinitionId && !string.IsNullOrWhiteSpace(mapping.GscUrl));

    /// <summary>
    /// Sums clicks and impressions per page or keyword id. Keys come from the current rows, plus
    /// previous-only keys when comparing; those get zero current values and HasCurrentData false.
    /// Example: current 10 clicks over 200 impressions and previous 4 over 100 give CTR 0.05,
    /// previous CTR 0.04 and ClicksChange 6.
    /// </summary>
    private static List<GscRow> Aggregate(List<GscPageKeywordPeriodic> current, List<GscPageKeywordPeriodic> previous, bool byPage, Dictionary<Guid, string> names, bool compare)
    {
        // For queries the null-forgiving access relies on the earlier filter that kept only rows
        // with a keyword id.
        Guid KeyOf(GscPageKeywordPeriodic row) => byPage ? row.GscPageId : row.GscKeywordId!.Value;
        // Sums are widened to long, so a total is not bounded by int even when each row is.
        var previousByKey = previous.GroupBy(KeyOf).ToDictionary(group => group.Key, group => (Clicks: group.Sum(row => (long)row.Clicks), Impressions: group.Sum(row => (long)row.Impressions)));
        var keys = current.Select(KeyOf).Concat(compare ? previousByKey.Keys : []).Distinct();
        var currentByKey = current.GroupBy(KeyOf).ToDictionary(group => group.Key, group => (Clicks: group.Sum(row => (long)row.Clicks), Impressions: group.Sum(row => (long)row.Impressions)));
        return keys.Select(key =>
        {
            // A missing key leaves the tuple at its default (0, 0), which gives a null CTR.
            var hasCurrent = currentByKey.TryGetValue(key, out var now);
            var hasPrevious = previousByKey.TryGetValue(key, out var before);
            var ctr = Ctr(now.Clicks, now.Impressions);
            var previousCtr = compare && hasPrevious ? Ctr(before.Clicks, before.Impressions) : null;
            return new GscRow(
                names.TryGetValue(key, out var name) ? name : key.ToString(),
                hasCurrent,
                now.Clicks,
                now.Impressions,
                ctr,
                compare ? before.Clicks : null,
                compare ? before.Impressions : null,
                previousCtr,
                compare ? now.Clicks - before.Clicks : null,
                compare ? now.Impressions - before.Impressions : null,
                compare && ctr is not null && previousCtr is not null ? ctr - previousCtr : null);
        }).ToList();
    }

    /// <summary>
    /// Null when there are no impressions; 3 clicks over 150 impressions gives 0.02.
    /// </summary>
    private static double? Ctr(long clicks, long impressions) => impressions == 0 ? null : (double)clicks / impressions;

    /// <summary>
    /// PageUrlContains is ignored for the query dimension; QueryContains is checked on the key,
    /// which TryParse allows only for queries. CTR limits reject previous-only groups and treat a
    /// null CTR as 0, so MinimumCtr 0 still drops them.
    /// </summary>
    private static bool Matches(GscRow row, GscQuery query) =>
        (query.PageUrlContains is null || query.Dimension != PageDimension || row.Key.Contains(query.PageUrlContains, StringComparison.OrdinalIgnoreCase))
        && (query.QueryContains is null || row.Key.Contains(query.QueryContains, StringComparison.OrdinalIgnoreCase))
        && (query.MinimumClicks is null || row.Clicks >= query.MinimumClicks)
        && (query.MaximumClicks is null || row.Clicks <= query.MaximumClicks)
        && (query.MinimumImpressions is null || row.Impressions >= query.MinimumImpressions)
        && (query.MaximumImpressions is null || row.Impressions <= query.MaximumImpressions)
        && (query.ClicksEqual is null || row.Clicks == query.ClicksEqual)
        && (query.MinimumCtr is null || (row.HasCurrentData && (row.Ctr ?? 0) >= query.MinimumCtr))
        && (query.MaximumCtr is null || (row.HasCurrentData && (row.Ctr ?? 0) <= query.MaximumCtr));

    private static IEnumerable<GscRow> Sort(List<GscRow> rows, string sortBy, bool descending)
    {
        // Any other value falls back to clicks, though TryParse only lets the five known sorts
        // through. Null CTRs and changes sort as 0.
        Func<GscRow, double> key = sortBy switch
        {
            ImpressionsSort => row => row.Impressions,
            CtrSort => row => row.Ctr ?? 0,
            ClicksChangeSort => row => row.ClicksChange ?? 0,
            ImpressionsChangeSort => row => row.ImpressionsChange ?? 0,
            _ => row => row.Clicks
        };
        // Ties are broken by key in ordinal ascending order in both directions, so equal values
        // come back in the same order every time.
        return descending ? rows.OrderByDescending(key).ThenBy(row => row.Key, StringComparer.Ordinal) : rows.OrderBy(key).ThenBy(row => row.Key, StringComparer.Ordinal);
    }

    /// <summary>
    /// Returns an error code, or null with the range set.
    /// </summary>
    internal static string? TryResolveRange(GscQuery query, DateTime today, out GscRange range)
    {
        // The out value must be set before any early return.
        range = default;
        var yesterday = today.AddDays(-1);
        // Last Sunday strictly before today: on a Monday it is yesterday, on a Wednesday three
        // days back, on a Sunday a week back; this ends the last complete Monday-to-Sunday week.
        var lastSunday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) - 1);
        // Last day of the previous calendar month.
        var lastMonthEnd = new DateTime(today.Year, today.Month, 1).AddDays(-1);
        DateTime start, end;
        GscPeriodType type;
        switch (query.Period)
        {
            case Last7Days or Last14Days or Last28Days:
                // Presets fix their own granularity, so an explicit one is rejected rather than
                // ignored.
                if (query.Granularity is not null) return ErrorCodes.InvalidArguments;
                // The range ends yesterday and counts both ends: Last7Days starts six days before
                // yesterday.
                var days = query.Period == Last7Days ? 7 : query.Period == Last14Days ? 14 : 28;
                (type, start, end) = (GscPeriodType.Daily, yesterday.AddDays(1 - days), yesterday);
                break;
            case Last6Weeks or Last12Weeks:
                if (query.Granularity is not null) return ErrorCodes.InvalidArguments;
                var weeks = query.Period == Last6Weeks ? 6 : 12;
                (type, start, end) = (GscPeriodType.Weekly, lastSunday.AddDays(1 - 7 * weeks), lastSunday);
                break;
            case Last6Months:
                if (query.Granularity is not null) return ErrorCodes.InvalidArguments;
                (type, start, end) = (GscPeriodType.Monthly, new DateTime(lastMonthEnd.Year, lastMonthEnd.Month, 1).AddMonths(-5), lastMonthEnd);
                break;
            case CustomPeriod:
                // Both dates must match DateFormat exactly, and end may equal start, so a one-day
                // range is allowed.
                if (!TryParseDate(query.StartDate, out start) || !TryParseDate(query.EndDate, out end) || end < start)
                    return ErrorCodes.CustomRangeRequiresDates;
                switch (query.Granularity)
                {
                    case Granularities.Daily:
                        type = GscPeriodType.Daily;
                        // Length counts both ends, so start equal to end is one day.
                        if ((end - start).TotalDays + 1 > MaximumDailyWindowDays) return ErrorCodes.DailyRangeOutOfBounds;
                        // A daily range must end by yesterday and start no earlier than the
                        // retention window before today.
                        if (end > yesterday || start < today.AddDays(-DailyRetentionDays)) return ErrorCodes.RangeExceedsRetention;
                        break;
                    case Granularities.Weekly:
                        type = GscPeriodType.Weekly;
                        // Weekly ranges must run Monday to Sunday and end by the last complete
                        // week; their length and look-back are not limited here.
                        if (start.DayOfWeek != DayOfWeek.Monday || end.DayOfWeek != DayOfWeek.Sunday || end > lastSunday) return ErrorCodes.WeeklyRangeOutOfBounds;
                        break;
                    case Granularities.Monthly:
                        type = GscPeriodType.Monthly;
                        // Monthly ranges start on the 1st and end on a month's last day, since the
                        // next day is then the 1st, no later than last month.
                        if (start.Day != 1 || end.AddDays(1).Day != 1 || end > lastMonthEnd) return ErrorCodes.MonthlyRangeOutOfBounds;
                        break;
                    default:
                        // Custom with no granularity, or an unknown one, is rejected.
                        return ErrorCodes.InvalidArguments;
                }

                break;
            default:
                return ErrorCodes.InvalidArguments;
        }

        DateTime? previousStart = null, previousEnd = null;
        if (query.CompareToPrevious)
        {
            // The previous range ends the day before start and matches its length: the same month
            // count for monthly, so it stays on whole months; the same day count otherwise, which
            // keeps weekly ranges on Monday. A 42-day weekly range gives a previous start 42 days
            // earlier.
            previousEnd = start.AddDays(-1);
            previousStart = type == GscPeriodType.Monthly
                ? start.AddMonths(-MonthsBetween(start, end))
                : start.AddDays(-((end - start).Days + 1));
            // Only daily comparisons are checked against retention; weekly and monthly previous
            // ranges are not bounded here.
            if (type == GscPeriodType.Daily && previousStart < today.AddDays(-DailyRetentionDays))
                return ErrorCodes.ComparisonExceedsDailyRetention;
        }

        range = new GscRange(type, start, end, previousStart, previousEnd);
        return null;
    }

    /// <summary>
    /// Inclusive count: a range within one month gives 1, and a range from the first to the last
    /// month of one year gives 12.
    /// </summary>
    private static int MonthsBetween(DateTime start, DateTime end) => (end.Year - start.Year) * 12 + end.Month - start.Month + 1;

    /// <summary>
    /// Weekly uses integer division, exact for Monday-to-Sunday ranges: 42 days give 6 buckets.
    /// </summary>
    private static int CountBuckets(DateTime start, DateTime end, GscPeriodType type) => type switch
    {
        GscPeriodType.Daily => (end - start).Days + 1,
        GscPeriodType.Weekly => ((end - start).Days + 1) / 7,
        _ => MonthsBetween(start, end)
    };

    /// <summary>
    /// A null value fails the parse, so a missing custom date yields CustomRangeRequiresDates.
    /// </summary>
    private static bool TryParseDate(string? value, out DateTime date)
        => DateTime.TryParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

    /// <summary>
    /// Every key of the schema must be present (null for an unused filter) and no other key.
    /// </summary>
    internal static bool TryParse(JsonElement arguments, out GscQuery query)
    {
        // Reset so a failed parse leaves an empty query, not a partial one.
        query = new GscQuery();
        if (arguments.ValueKind != JsonValueKind.Object)
            return false;

        // Allowed names are the public field values of ParameterNames, read by reflection on each
        // call; one unknown key rejects the whole call. Only dimension and period are required;
        // any other missing key reads as null.
        var known = typeof(ParameterNames).GetFields().Select(field => (string)field.GetValue(null)!).ToHashSet(StringComparer.Ordinal);
        if (arguments.EnumerateObject().Any(property => !known.Contains(property.Name)))
            return false;

        try
        {
            // Each helper throws FormatException on a wrong JSON kind or a bad value; it is caught
            // below and turns into false.
            query = new GscQuery
            {
                Dimension = RequiredString(arguments, ParameterNames.Dimension),
                Period = RequiredString(arguments, ParameterNames.Period),
                Granularity = OptionalString(arguments, ParameterNames.Granularity),
                StartDate = OptionalString(arguments, ParameterNames.StartDate),
                EndDate = OptionalString(arguments, ParameterNames.EndDate),
                PageUrlContains = OptionalString(arguments, ParameterNames.PageUrlContains),
                QueryContains = OptionalString(arguments, ParameterNames.QueryContains),
                CompareToPrevious = OptionalBool(arguments, ParameterNames.CompareToPrevious) ?? false,
                MinimumClicks = OptionalCount(arguments, ParameterNames.MinimumClicks),
                MaximumClicks = OptionalCount(arguments, ParameterNames.MaximumClicks),
                MinimumImpressions = OptionalCount(arguments, ParameterNames.MinimumImpressions),
                MaximumImpressions = OptionalCount(arguments, ParameterNames.MaximumImpressions),
                ClicksEqual = OptionalCount(arguments, ParameterNames.ClicksEqual),
                MinimumCtr = OptionalRatio(arguments, ParameterNames.MinimumCtr),
                MaximumCtr = OptionalRatio(arguments, ParameterNames.MaximumCtr),
                SortBy = OptionalString(arguments, ParameterNames.SortBy) ?? ClicksSort,
                SortDescending = OptionalBool(arguments, ParameterNames.SortDescending) ?? true,
                Limit = OptionalCount(arguments, ParameterNames.Limit) ?? DefaultResultLimit
            };
        }
        catch (FormatException)
        {
            return false;
        }

        // Cross-field rules: a change sort needs a comparison, QueryContains needs the query
        // dimension, Limit lies in 1..MaximumResultLimit, and both search texts are length-capped.
        return query.Dimension is PageDimension or QueryDimension
               && query.SortBy is ClicksSort or ImpressionsSort or CtrSort or ClicksChangeSort or ImpressionsChangeSort
               && (query.SortBy is not (ClicksChangeSort or ImpressionsChangeSort) || query.CompareToPrevious)
               && query.Limit is >= 1 and <= MaximumResultLimit
               && (query.QueryContains is null || query.Dimension == QueryDimension)
               && (query.PageUrlContains?.Length ?? 0) <= MaximumSearchTextLength
               && (query.QueryContains?.Length ?? 0) <= MaximumSearchTextLength;
    }

    private static string RequiredString(JsonElement arguments, string name)
        => OptionalString(arguments, name) ?? throw new FormatException(name);

    private static string? OptionalString(JsonElement arguments, string name)
        => !arguments.TryGetProperty(name, out var value) || value.ValueKind == JsonValueKind.Null ? null
            : value.ValueKind == JsonValueKind.String ? value.GetString() : throw new FormatException(name);

    private static bool? OptionalBool(JsonElement arguments, string name)
        => !arguments.TryGetProperty(name, out var value) || value.ValueKind == JsonValueKind.Null ? null
            : value.ValueKind is JsonValueKind.True or JsonValueKind.False ? value.GetBoolean() : throw new FormatException(name);

    /// <summary>
    /// Counts must be JSON numbers that fit an int and are not negative; 1.5 or -1 is rejected.
    /// </summary>
    private static int? OptionalCount(JsonElement arguments, string name)
        => !arguments.TryGetProperty(name, out var value) || value.ValueKind == JsonValueKind.Null ? null
            : value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number) && number >= 0 ? number : throw new FormatException(name);

    /// <summary>
    /// Ratios are inclusive between 0 and 1, so a 5% CTR is written 0.05.
    /// </summary>
    private static double? OptionalRatio(JsonElement arguments, string name)
        => !arguments.TryGetProperty(name, out var value) || value.ValueKind == JsonValueKind.Null ? null
            : value.ValueKind == JsonValueKind.Number && value.GetDouble() is >= 0 and <= 1 and var ratio ? ratio : throw new FormatException(name);

    /// <summary>
    /// Error results use default serializer options, unlike the success result.
    /// </summary>
    private static string Error(string error) => JsonSerializer.Serialize(new { status = ChatToolStatuses.Error, error });

    /// <summary>
    /// Defaults match those TryParse applies when optional keys are absent.
    /// </summary>
    internal sealed record GscQuery
    {
        public string Dimension { get; init; } = string.Empty;
        public string Period { get; init; } = string.Empty;
        public string? Granularity { get; init; }
        public string? StartDate { get; init; }
        public string? EndDate { get; init; }
        public string? PageUrlContains { get; init; }
        public string? QueryContains { get; init; }
        public bool CompareToPrevious { get; init; }
        public int? MinimumClicks { get; init; }
        public int? MaximumClicks { get; init; }
        public int? MinimumImpressions { get; init; }
        public int? MaximumImpressions { get; init; }
        public int? ClicksEqual { get; init; }
        public double? MinimumCtr { get; init; }
        public double? MaximumCtr { get; init; }
        public string SortBy { get; init; } = ClicksSort;
        public bool SortDescending { get; init; } = true;
        public int Limit { get; init; } = DefaultResultLimit;
    }

    /// <summary>
    /// PreviousStart and PreviousEnd are either both set, when comparing, or both null.
    /// </summary>
    internal readonly record struct GscRange(GscPeriodType PeriodType, DateTime Start, DateTime End, DateTime? PreviousStart, DateTime? PreviousEnd);

    /// <summary>
    /// One result row; Key is the page URL, keyword text or id string. It is serialized with
    /// ResultOptions, so property names appear in camelCase.
    /// </summary>
    private sealed record GscRow(string Key, bool HasCurrentData, long Clicks, long Impressions, double? Ctr, long? PreviousClicks, long? PreviousImpressions, double? PreviousCtr, long? ClicksChange, long? ImpressionsChange, double? CtrChange);
}
