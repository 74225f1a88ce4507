// Stand-in for Google's GA4 Data API servers: computes RunReport, RunRealtimeReport and RunPivotReport
// answers from the rows of the local data file (Google.StandIn.GoogleStandInData). Rows are filtered
// by date (or minute) range and dimension filter, grouped by the requested dimensions and their
// metric columns summed; rate and average metrics are computed from the sums (MetricFormulas), and
// metric expressions such as "userEngagementDuration/sessions" are evaluated on the sums. With more
// than one date range each row carries a "dateRange" dimension holding the range's name.
using System.Globalization;
using System.Text.RegularExpressions;
using Google.StandIn;
using Grpc.Core;

namespace Google.Analytics.Data.V1Beta;

/// <summary>
/// Each request opens a quota ledger and turns data rows into sources. It drops the sources that
/// fail the dimension filter and groups the rest by the requested dimensions. It then applies the
/// metric filter, the empty-row rule, ordering, paging and aggregation rows, and finally charges
/// quota for the number of sources read.
/// </summary>
internal sealed class ReportEngine(AnalyticsData data, AnalyticsProperty property, DateTime utcNow)
{
    private const string DateRangeDimension = "dateRange";
    private const long DefaultLimit = 10000;
    private const long MaxLimit = 250000;

    private readonly DateOnly _today = property.Today(utcNow);

    internal AnalyticsProperty Property => property;

    public RunReportResponse RunReport(RunReportRequest request)
    {
        using var quota = QuotaLedger.Begin(data.Quota, property.Id);
        var dimensions = request.Dimensions.Select(x => x.Name).ToList();
        var sources = request.CohortSpec is { } cohortSpec
            ? CohortSources(cohortSpec)
            : DateSources(request.DateRanges, dimensions);
        sources = sources.Where(s => Matches(request.DimensionFilter, name => s.Dimension(name))).ToList();
        foreach (var cohort in sources.Where(s => s.IsCohort).GroupBy(s => s.RangeName))
        {
            var joined = cohort.Sum(s => s.CohortJoined);
            foreach (var source in cohort)
            {
                source.CohortTotal = joined;
            }
        }

        var metrics = request.Metrics.ToList();
        var groups = GroupBy(sources, dimensions, metrics);
        var rows = groups
            .Where(g => Matches(request.MetricFilter, name => MetricFormulas.Format(name, g.Value(name))))
            .Where(g => request.KeepEmptyRows || HasData(g, metrics))
            .ToList();
        rows = Order(rows, request.OrderBys, dimensions);

        var response = new RunReportResponse
        {
            RowCount = rows.Count,
            Kind = "analyticsData#runReport",
            Metadata = new ResponseMetaData { CurrencyCode = property.CurrencyCode, TimeZone = property.TimeZone },
        };
        response.DimensionHeaders.Add(dimensions.Select(name => new DimensionHeader { Name = name }));
        response.MetricHeaders.Add(metrics.Select(Header));
        response.Rows.Add(Page(rows, request.Offset, request.Limit).Select(g => ToRow(g, metrics)));
        AddAggregations(request.MetricAggregations, rows, dimensions, metrics, response.Totals, response.Maximums, response.Minimums);
        response.PropertyQuota = quota.Charge(sources.Count, request.ReturnPropertyQuota);
        return response;
    }

    public RunRealtimeReportResponse RunRealtimeReport(RunRealtimeReportRequest request)
    {
        using var quota = QuotaLedger.Begin(data.Quota, property.Id);
        var dimensions = request.Dimensions.Select(x => x.Name).ToList();
        // The API accepts at most two minute ranges; this stub takes any number, and each range
        // adds its own dateRange value.
        var ranges = request.MinuteRanges.Count == 0
            ? new List<MinuteRange> { new() { StartMinutesAgo = 29, EndMinutesAgo = 0 } }
            : request.MinuteRanges.ToList();
        if (ranges.Count > 1 && !dimensions.Contains(DateRangeDimension))
        {
            dimensions.Add(DateRangeDimension);
        }

        var sources = new List<Source>();
        for (var i = 0; i < ranges.Count; i++)
        {
            var range = ranges[i];
            var name = string.IsNullOrEmpty(range.Name) ? $"date_range_{i}" : range.Name;
            var start = range.StartMinutesAgo == 0 && range.EndMinutesAgo == 0 && string.IsNullOrEmpty(range.Name) ? 29 : range.StartMinutesAgo;
            if (start > 29 || range.EndMinutesAgo > start)
            {
                throw Invalid($"Minute range {name} must lie within the last 30 minutes, start before its end.");
            }

            sources.AddRange(data.RealtimeReportRows
                .Where(row => row.MinutesAgo <= start && row.MinutesAgo >= range.EndMinutesAgo)
                .Select(row => new Source(this, row, name, _today, _today, null, 0)));
        }

        sources = sources.Where(s => Matches(request.DimensionFilter, name => s.Dimension(name))).ToList();
        var metrics = request.Metrics.ToList();
        var rows = GroupBy(sources, dimensions, metrics)
            .Where(g => Matches(request.MetricFilter, name => MetricFormulas.Format(name, g.Value(name))))
            .Where(g => HasData(g, metrics))
            .ToList();
        rows = Order(rows, request.OrderBys, dimensions);

        var response = new RunRealtimeReportResponse { RowCount = rows.Count, Kind = "analyticsData#runRealtimeReport" };
        response.DimensionHeaders.Add(dimensions.Select(name => new DimensionHeader { Name = name }));
        response.MetricHeaders.Add(metrics.Select(Header));
        response.Rows.Add(Page(rows, 0, request.Limit).Select(g => ToRow(g, metrics)));
        AddAggregations(request.MetricAggregations, rows, dimensions, metrics, response.Totals, response.Maximums, response.Minimums);
        response.PropertyQuota = quota.Charge(sources.Count, request.ReturnPropertyQuota);
        return response;
    }

    public RunPivotReportResponse RunPivotReport(RunPivotReportRequest request)
    {
        using var quota = QuotaLedger.Begin(data.Quota, property.Id);
        var requested = request.Dimensions.Select(x => x.Name).ToHashSet(StringComparer.Ordinal);
        var fieldNames = request.Pivots.SelectMany(p => p.FieldNames).ToList();
        if (request.Pivots.Count == 0 || fieldNames.Any(name => name != DateRangeDimension && !requested.Contains(name)))
        {
            throw Invalid("Every pivot field name must be one of the request's dimensions.");
        }

        var sources = DateSources(request.DateRanges, new List<string>(fieldNames))
            .Where(s => Matches(request.DimensionFilter, name => s.Dimension(name)))
            .ToList();
        var metrics = request.Metrics.ToList();
        var groups = GroupBy(sources, fieldNames, metrics)
            .Where(g => Matches(request.MetricFilter, name => MetricFormulas.Format(name, g.Value(name))))
            .Where(g => request.KeepEmptyRows || HasData(g, metrics))
            .ToList();

        // Each pivot keeps its own top combinations of its field values, ordered by its order-bys;
        // rows are the groups whose every pivot part is kept, in the pivots' rank order.
        var ranks = new List<Dictionary<string, int>>();
        var offset = 0;
        foreach (var pivot in request.Pivots)
        {
            var indexes = Enumerable.Range(offset, pivot.FieldNames.Count).ToArray();
            offset += pivot.FieldNames.Count;
            var parts = groups
                .GroupBy(g => Key(indexes.Select(i => g.Values[i])))
                .Select(part => new Group(pivot.FieldNames.ToList(), indexes.Select(i => part.First().Values[i]).ToArray(), part.SelectMany(g => g.Sources).ToList())
                {
                    Children = part.ToList(),
                    ChildDimensions = fieldNames,
                    Expressions = part.First().Expressions,
                })
                .ToList();
            parts = Order(parts, pivot.OrderBys, pivot.FieldNames.ToList());
            // The API requires each pivot to state a limit; here a missing or non-positive limit
            // falls back to 10,000 through Page.
            ranks.Add(Page(parts, pivot.Offset, pivot.Limit)
                .Select((part, rank) => (Key(part.Values), rank))
                .ToDictionary(x => x.Item1, x => x.rank, StringComparer.Ordinal));
        }

        var kept = groups
            .Select(g =>
            {
                var position = 0;
                var rankOfGroup = new List<int>();
                foreach (var (pivot, rank) in request.Pivots.Zip(ranks))
                {
                    var key = Key(g.Values.Skip(position).Take(pivot.FieldNames.Count));
                    position += pivot.FieldNames.Count;
                    rankOfGroup.Add(rank.TryGetValue(key, out var r) ? r : -1);
                }

                return (Group: g, Ranks: rankOfGroup);
            })
            .Where(x => x.Ranks.All(r => r >= 0))
            .OrderBy(x => x.Ranks, RankComparer.Instance)
            .Select(x => x.Group)
            .ToList();

        // The API also fills PivotHeaders with each pivot's kept dimension combinations and row
        // counts; this stub leaves them empty and returns only the flat rows.
        var response = new RunPivotReportResponse
        {
            Kind = "analyticsData#runPivotReport",
            Metadata = new ResponseMetaData { CurrencyCode = property.CurrencyCode, TimeZone = property.TimeZone },
        };
        response.DimensionHeaders.Add(fieldNames.Select(name => new DimensionHeader { Name = name }));
        response.MetricHeaders.Add(metrics.Select(Header));
        response.Rows.Add(kept.Select(g => ToRow(g, metrics)));
        response.PropertyQuota = quota.Charge(sources.Count, request.ReturnPropertyQuota);
        return response;
    }

    // ---- sources: one data-file row seen in one date range (or cohort period) ----

    private List<Source> DateSources(IList<DateRange> dateRanges, List<string> dimensions)
    {
        if (dateRanges.Count == 0)
        {
            throw Invalid("Requests without a cohort spec must specify at least one date range.");
        }

        // The API rejects a request with more than four date ranges; this stub accepts any number.
        if (dateRanges.Count > 1 && !dimensions.Contains(DateRangeDimension))
        {
            dimensions.Add(DateRangeDimension);
        }

        var sources = new List<Source>();
        for (var i = 0; i < dateRanges.Count; i++)
        {
            var range = dateRanges[i];
            var name = string.IsNullOrEmpty(range.Name) ? $"date_range_{i}" : range.Name;
            var start = ParseDate(range.StartDate, "startDate");
            var end = ParseDate(range.EndDate, "endDate");
            if (end < start)
            {
                throw Invalid($"Date range {name} ends before it starts.");
            }

            sources.AddRange(data.ReportRows
                .Select(row => (Row: row, Date: row.Date(_today)))
                .Where(x => x.Date >= start && x.Date <= end)
                .Select(x => new Source(this, x.Row, name, x.Date, start, null, 0)));
        }

        return sources;
    }

    private List<Source> CohortSources(CohortSpec spec)
    {
        var range = spec.CohortsRange ?? throw Invalid("A cohort spec needs a cohorts range.");
        if (range.Granularity == CohortsRange.Types.Granularity.Unspecified || range.EndOffset < range.StartOffset)
        {
            throw Invalid("The cohorts range needs a granularity and an end offset not before its start offset.");
        }

        var sources = new List<Source>();
        for (var i = 0; i < spec.Cohorts.Count; i++)
        {
            var cohort = spec.Cohorts[i];
            var name = string.IsNullOrEmpty(cohort.Name) ? $"cohort_{i}" : cohort.Name;
            var cohortStart = ParseDate(cohort.DateRange?.StartDate ?? "", "cohort startDate");
            var cohortEnd = ParseDate(cohort.DateRange?.EndDate ?? "", "cohort endDate");
            var members = data.ReportRows
                .Select(row => (Row: row, Date: row.Date(_today), First: row.FirstSessionDate(_today)))
                .Where(x => x.First >= cohortStart && x.First <= cohortEnd)
                .ToList();
            for (var n = range.StartOffset; n <= range.EndOffset; n++)
            {
                var (periodStart, periodEnd) = Period(cohortStart, range.Granularity, n);
                sources.AddRange(members
                    .Where(x => x.Date >= periodStart && x.Date <= periodEnd)
                    .Select(x => new Source(this, x.Row, name, x.Date, cohortStart, range.Granularity, n)));
            }
        }

        return sources;
    }

    private static (DateOnly Start, DateOnly End) Period(DateOnly start, CohortsRange.Types.Granularity granularity, int n) => granularity switch
    {
        CohortsRange.Types.Granularity.Daily => (start.AddDays(n), start.AddDays(n)),
        CohortsRange.Types.Granularity.Weekly => (start.AddDays(7 * n), start.AddDays(7 * n + 6)),
        _ => (start.AddMonths(n), start.AddMonths(n + 1).AddDays(-1)),
    };

    private DateOnly ParseDate(string value, string field)
    {
        if (value == "today") return _today;
        if (value == "yesterday") return _today.AddDays(-1);
        if (value.EndsWith("daysAgo", StringComparison.Ordinal)
            && int.TryParse(value[..^"daysAgo".Length], NumberStyles.None, CultureInfo.InvariantCulture, out var days))
        {
            return _today.AddDays(-days);
        }

        if (DateOnly.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return date;
        }

        throw Invalid($"Invalid {field} \"{value}\": use yyyy-MM-dd, NdaysAgo, yesterday or today.");
    }

    internal sealed class Source(ReportEngine engine, DataRow row, string rangeName, DateOnly date, DateOnly rangeStart, CohortsRange.Types.Granularity? granularity, int cohortOffset)
    {
        public string RangeName => rangeName;

        /// <summary>The users who joined this source's cohort (the same for each of its periods).</summary>
        public double CohortTotal { get; set; }

        /// <summary>What this source adds to its cohort's total: new users of the cohort's first period.</summary>
        public double CohortJoined => IsCohort && cohortOffset == 0 && row.FirstSessionDaysAgo is null
            ? row.Metrics.GetValueOrDefault("newUsers", row.Metrics.GetValueOrDefault("activeUsers"))
            : 0;
        public bool IsCohort => granularity is not null;

        public double Metric(string name)
        {
            if (IsCohort && name is "cohortActiveUsers" or "cohortTotalUsers")
            {
                // Rows that carry no first-session date count their new users as the cohort; rows
                // that do (returning users) count their active users in the period.
                var joined = row.FirstSessionDaysAgo is null
                    ? row.Metrics.GetValueOrDefault("newUsers", row.Metrics.GetValueOrDefault("activeUsers"))
                    : row.Metrics.GetValueOrDefault("activeUsers");
                return name == "cohortActiveUsers" ? joined : CohortTotal;
            }

            // Any name missing from the row, whether or not the API knows it, gives 0 here; the
            // API instead rejects an unknown metric name with an INVALID_ARGUMENT error.
            return row.Metrics.GetValueOrDefault(name);
        }

        public IEnumerable<string> MetricNames => IsCohort
            ? row.Metrics.Keys.Append("cohortActiveUsers").Append("cohortTotalUsers")
            : row.Metrics.Keys;

        public string Dimension(string name)
        {
            if (row.Dimensions.TryGetValue(name, out var value))
            {
                return value;
            }

            var hour = row.Dimensions.GetValueOrDefault("hour", "00");
            // A name that the row lacks and that no arm derives gives "(not set)"; the API instead
            // rejects a request naming an unknown dimension with INVALID_ARGUMENT.
            return name switch
            {
                DateRangeDimension or "cohort" => rangeName,
                "date" => date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                "year" => date.ToString("yyyy", CultureInfo.InvariantCulture),
                "month" => date.ToString("MM", CultureInfo.InvariantCulture),
                "day" => date.ToString("dd", CultureInfo.InvariantCulture),
                "yearMonth" => date.ToString("yyyyMM", CultureInfo.InvariantCulture),
                "dayOfWeek" => ((int)date.DayOfWeek).ToString(CultureInfo.InvariantCulture),
                "dayOfWeekName" => date.DayOfWeek.ToString(),
                "week" => SundayWeek(date).ToString("00", CultureInfo.InvariantCulture),
                "yearWeek" => date.ToString("yyyy", CultureInfo.InvariantCulture) + SundayWeek(date).ToString("00", CultureInfo.InvariantCulture),
                "isoWeek" => ISOWeek.GetWeekOfYear(date.ToDateTime(TimeOnly.MinValue)).ToString("00", CultureInfo.InvariantCulture),
                "isoYear" => ISOWeek.GetYear(date.ToDateTime(TimeOnly.MinValue)).ToString(CultureInfo.InvariantCulture),
                "isoYearIsoWeek" => ISOWeek.GetYear(date.ToDateTime(TimeOnly.MinValue)).ToString(CultureInfo.InvariantCulture)
                    + ISOWeek.GetWeekOfYear(date.ToDateTime(TimeOnly.MinValue)).ToString("00", CultureInfo.InvariantCulture),
                "hour" => hour,
                "dateHour" => date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + hour,
                "nthDay" => (date.DayNumber - rangeStart.DayNumber).ToString("0000", CultureInfo.InvariantCulture),
                "nthWeek" => ((date.DayNumber - rangeStart.DayNumber) / 7).ToString("0000", CultureInfo.InvariantCulture),
                "nthMonth" => ((date.Year - rangeStart.Year) * 12 + date.Month - rangeStart.Month).ToString("0000", CultureInfo.InvariantCulture),
                "cohortNthDay" or "cohortNthWeek" or "cohortNthMonth" => cohortOffset.ToString("0000", CultureInfo.InvariantCulture),
                "minutesAgo" => row.MinutesAgo.ToString("00", CultureInfo.InvariantCulture),
                "firstSessionDate" => row.FirstSessionDate(engine._today).ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                "isKeyEvent" => engine.IsKeyEvent(row) ? "true" : "false",
                "streamId" => engine.Property.DataStreams.FirstOrDefault()?.Id ?? "(not set)",
                "hostName" => Uri.TryCreate(engine.Property.DataStreams.FirstOrDefault()?.DefaultUri, UriKind.Absolute, out var uri) ? uri.Host : "(not set)",
                "sessionManualCampaignName" or "campaignName" => row.Dimensions.GetValueOrDefault("sessionCampaignName", "(not set)"),
                "sessionSourceMedium" => $"{Dimension("sessionSource")} / {Dimension("sessionMedium")}",
                "landingPage" or "landingPagePlusQueryString" or "pagePathPlusQueryString" => row.Dimensions.GetValueOrDefault("pagePath", "(not set)"),
                "unifiedScreenName" => row.Dimensions.GetValueOrDefault("pageTitle", "(not set)"),
                _ => "(not set)",
            };
        }

        private static int SundayWeek(DateOnly date)
        {
            var firstDay = new DateOnly(date.Year, 1, 1);
            return (date.DayOfYear + (int)firstDay.DayOfWeek - 1) / 7;
        }
    }

    private bool IsKeyEvent(DataRow row) =>
        row.Dimensions.TryGetValue("eventName", out var eventName) && property.KeyEvents.Contains(eventName, StringComparer.Ordinal);

    // ---- grouping, ordering, paging ----

    internal sealed class Group(List<string> dimensions, string[] values, List<Source> sources)
    {
        private Dictionary<string, double>? _sums;

        public string[] Values => values;
        public List<Source> Sources => sources;
        public List<Group>? Children { get; init; }
        public List<string>? ChildDimensions { get; init; }

        public IReadOnlyDictionary<string, double> Sums => _sums ??= Sum(sources);

        public string DimensionValue(string name)
        {
            var index = dimensions.IndexOf(name);
            return index >= 0 ? values[index] : "";
        }

        /// <summary>The request's metrics defined by an expression, by name.</summary>
        public IReadOnlyDictionary<string, string>? Expressions { get; init; }

        public double Value(string metricName) =>
            Expressions is not null && Expressions.TryGetValue(metricName, out var expression)
                ? MetricFormulas.Evaluate(expression, Sums)
                : MetricFormulas.Compute(metricName, Sums);

        public double Metric(Metric metric) => string.IsNullOrEmpty(metric.Expression)
            ? Value(metric.Name)
            : MetricFormulas.Evaluate(metric.Expression, Sums);

        private static Dictionary<string, double> Sum(IEnumerable<Source> sources)
        {
            var sums = new Dictionary<string, double>(StringComparer.Ordinal);
            foreach (var source in sources)
            {
                foreach (var name in source.MetricNames)
                {
                    sums[name] = name == "cohortTotalUsers"
                        ? Math.Max(sums.GetValueOrDefault(name), source.Metric(name))
                        : sums.GetValueOrDefault(name) + source.Metric(name);
                }
            }

            return sums;
        }
    }

    private static List<Group> GroupBy(List<Source> sources, List<string> dimensions, IEnumerable<Metric> metrics)
    {
        var expressions = metrics
            .Where(m => !string.IsNullOrEmpty(m.Expression))
            .GroupBy(m => m.Name, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First().Expression, StringComparer.Ordinal);
        return sources
            .GroupBy(s => Key(dimensions.Select(s.Dimension)), StringComparer.Ordinal)
            .Select(g => new Group(dimensions, dimensions.Select(g.First().Dimension).ToArray(), g.ToList()) { Expressions = expressions })
            .ToList();
    }

    /// <summary>Rows whose metrics are all 0 are left out (KeepEmptyRows keeps them); a report
    /// without metrics keeps every row.</summary>
    private static bool HasData(Group group, List<Metric> metrics) =>
        metrics.Count == 0 || metrics.Any(m => group.Metric(m) != 0);

    private static string Key(IEnumerable<string> values) =>
        string.Join('\u001f', values.Select(v => v.Length.ToString(CultureInfo.InvariantCulture) + ":" + v));

    private static List<Group> Order(List<Group> groups, IList<OrderBy> orderBys, List<string> dimensions)
    {
        if (orderBys.Count == 0)
        {
            // No order requested: a stable order by the dimension values.
            return groups.OrderBy(g => string.Join('\u001f', g.Values), StringComparer.Ordinal).ToList();
        }

        IOrderedEnumerable<Group>? ordered = null;
        foreach (var orderBy in orderBys)
        {
            Comparison<Group> compare;
            if (orderBy.Metric is { } metric)
            {
                compare = (a, b) => a.Value(metric.MetricName).CompareTo(b.Value(metric.MetricName));
            }
            else if (orderBy.Dimension is { } dimension)
            {
                compare = dimension.OrderType switch
                {
                    OrderBy.Types.DimensionOrderBy.Types.OrderType.Numeric => (a, b) =>
                        ParseNumber(a.DimensionValue(dimension.DimensionName)).CompareTo(ParseNumber(b.DimensionValue(dimension.DimensionName))),
                    OrderBy.Types.DimensionOrderBy.Types.OrderType.CaseInsensitiveAlphanumeric => (a, b) =>
                        string.Compare(a.DimensionValue(dimension.DimensionName), b.DimensionValue(dimension.DimensionName), StringComparison.OrdinalIgnoreCase),
                    _ => (a, b) => string.CompareOrdinal(a.DimensionValue(dimension.DimensionName), b.DimensionValue(dimension.DimensionName)),
                };
            }
            else if (orderBy.Pivot is { } pivot)
            {
                compare = (a, b) => PivotValue(a, pivot).CompareTo(PivotValue(b, pivot));
            }
            else
            {
                continue;
            }

            var comparer = Comparer<Group>.Create(orderBy.Desc ? (a, b) => compare(b, a) : compare);
            ordered = ordered is null ? groups.OrderBy(g => g, comparer) : ordered.ThenBy(g => g, comparer);
        }

        return ordered?.ToList() ?? groups;
    }

    /// <summary>The metric of a pivot part, summed over its rows that match the selections.</summary>
    private static double PivotValue(Group part, OrderBy.Types.PivotOrderBy pivot)
    {
        var children = part.Children ?? new List<Group> { part };
        var dimensions = part.ChildDimensions ?? new List<string>();
        var selected = children
            .Where(child => pivot.PivotSelections.All(selection =>
                dimensions.IndexOf(selection.DimensionName) is var index and >= 0
                && child.Values[index] == selection.DimensionValue))
            .SelectMany(child => child.Sources)
            .ToList();
        return new Group(dimensions, Array.Empty<string>(), selected) { Expressions = part.Expressions }.Value(pivot.MetricName);
    }

    private static double ParseNumber(string value) =>
        double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : double.MinValue;

    private static IEnumerable<T> Page<T>(IEnumerable<T> rows, long offset, long limit) =>
        rows.Skip((int)Math.Max(0, offset)).Take((int)(limit <= 0 ? DefaultLimit : Math.Min(limit, MaxLimit)));

    private static Row ToRow(Group group, IEnumerable<Metric> metrics)
    {
        var row = new Row();
        row.DimensionValues.Add(group.Values.Select(v => new DimensionValue { Value = v }));
        row.MetricValues.Add(metrics.Select(m => new MetricValue { Value = Format(m, group.Metric(m)) }));
        return row;
    }

    private static MetricHeader Header(Metric metric) => new()
    {
        Name = metric.Name,
        Type = string.IsNullOrEmpty(metric.Expression) ? MetricFormulas.TypeOf(metric.Name) : MetricType.TypeFloat,
    };

    private static string Format(Metric metric, double value) =>
        MetricFormulas.Format(string.IsNullOrEmpty(metric.Expression) ? metric.Name : "expression", value);

    private static void AddAggregations(
        IList<MetricAggregation> aggregations, List<Group> rows, List<string> dimensions, List<Metric> metrics,
        IList<Row> totals, IList<Row> maximums, IList<Row> minimums)
    {
        // With a dateRange dimension, every aggregate comes once per date range.
        var rangeIndex = dimensions.IndexOf(DateRangeDimension);
        var byRange = rows
            .GroupBy(g => rangeIndex >= 0 ? g.Values[rangeIndex] : "")
            .OrderBy(g => g.Key, StringComparer.Ordinal)
            .ToList();
        foreach (var aggregation in aggregations.Distinct())
        {
            var (label, target) = aggregation switch
            {
                MetricAggregation.Total => ("RESERVED_TOTAL", totals),
                MetricAggregation.Maximum => ("RESERVED_MAX", maximums),
                MetricAggregation.Minimum => ("RESERVED_MIN", minimums),
                _ => ("", null),
            };
            if (target is null)
            {
                continue;
            }

            foreach (var range in byRange)
            {
                var values = dimensions.Select((name, i) => i == rangeIndex ? range.Key : label).ToArray();
                var total = new Group(dimensions, values, range.SelectMany(g => g.Sources).ToList()) { Expressions = range.First().Expressions };
                var row = new Row();
                row.DimensionValues.Add(values.Select(v => new DimensionValue { Value = v }));
                row.MetricValues.Add(metrics.Select(m => new MetricValue
                {
                    Value = Format(m, aggregation switch
                    {
                        MetricAggregation.Maximum => range.Max(g => g.Metric(m)),
                        MetricAggregation.Minimum => range.Min(g => g.Metric(m)),
                        _ => total.Metric(m),
                    }),
                }));
                target.Add(row);
            }
        }
    }

    // ---- filters ----

    private static bool Matches(FilterExpression? expression, Func<string, string> valueOf)
    {
        if (expression is null)
        {
            return true;
        }

        if (expression.AndGroup is { } and)
        {
            return and.Expressions.All(e => Matches(e, valueOf));
        }

        if (expression.OrGroup is { } or)
        {
            return or.Expressions.Count == 0 || or.Expressions.Any(e => Matches(e, valueOf));
        }

        if (expression.NotExpression is { } not)
        {
            return !Matches(not, valueOf);
        }

        return expression.Filter is not { } filter || Matches(filter, valueOf(filter.FieldName));
    }

    private static bool Matches(Filter filter, string value)
    {
        if (filter.StringFilter is { } text)
        {
            var comparison = text.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var options = text.CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
            // Regular expressions use .NET syntax here, while the API evaluates them as RE2. RE2
            // has no backreferences or lookaround, so the API rejects some patterns that match
            // here.
            return text.MatchType switch
            {
                Filter.Types.StringFilter.Types.MatchType.BeginsWith => value.StartsWith(text.Value, comparison),
                Filter.Types.StringFilter.Types.MatchType.EndsWith => value.EndsWith(text.Value, comparison),
                Filter.Types.StringFilter.Types.MatchType.Contains => value.Contains(text.Value, comparison),
                Filter.Types.StringFilter.Types.MatchType.FullRegexp => Regex.IsMatch(value, $"^(?:{text.Value})$", options),
                Filter.Types.StringFilter.Types.MatchType.PartialRegexp => Regex.IsMatch(value, text.Value, options),
                _ => string.Equals(value, text.Value, comparison),
            };
        }

        if (filter.InListFilter is { } list)
        {
            var comparer = list.CaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
            return list.Values.Contains(value, comparer);
        }

        if (filter.NumericFilter is { } numeric)
        {
            var number = ParseNumber(value);
            var target = numeric.Value is { } v ? (v.DoubleValue != 0 ? v.DoubleValue : v.Int64Value) : 0;
            return numeric.Operation switch
            {
                Filter.Types.NumericFilter.Types.Operation.LessThan => number < target,
                Filter.Types.NumericFilter.Types.Operation.LessThanOrEqual => number <= target,
                Filter.Types.NumericFilter.Types.Operation.GreaterThan => number > target,
                Filter.Types.NumericFilter.Types.Operation.GreaterThanOrEqual => number >= target,
                _ => number == target,
            };
        }

        return true;
    }

    private static RpcException Invalid(string message) => new(new Status(StatusCode.InvalidArgument, message));

    private sealed class RankComparer : IComparer<List<int>>
    {
        public static readonly RankComparer Instance = new();

        public int Compare(List<int>? x, List<int>? y)
        {
            for (var i = 0; i < Math.Min(x!.Count, y!.Count); i++)
            {
                if (x[i] != y[i]) return x[i].CompareTo(y[i]);
            }

            return x.Count.CompareTo(y.Count);
        }
    }
}
