// Stand-in for the request messages of Google.Analytics.Data.V1Beta (the GA4 Data API client library,
// not served here): plain classes with the fields the add-on sets; unset message fields are null.
using Google.Protobuf.Collections;

namespace Google.Analytics.Data.V1Beta;

/// <summary>
/// Unlike the library's generated messages, these classes compare by reference rather than by field
/// values, leave out some fields (such as CurrencyCode), and have string setters that accept null
/// where the generated setters throw ArgumentNullException.
/// </summary>
public sealed class RunReportRequest
{
    public string Property { get; set; } = "";
    public RepeatedField<Dimension> Dimensions { get; } = new();
    public RepeatedField<Metric> Metrics { get; } = new();
    public RepeatedField<DateRange> DateRanges { get; } = new();
    public FilterExpression? DimensionFilter { get; set; }
    public FilterExpression? MetricFilter { get; set; }
    public long Offset { get; set; }
    public long Limit { get; set; }
    public RepeatedField<MetricAggregation> MetricAggregations { get; } = new();
    public RepeatedField<OrderBy> OrderBys { get; } = new();
    public CohortSpec? CohortSpec { get; set; }
    public bool KeepEmptyRows { get; set; }
    public bool ReturnPropertyQuota { get; set; }

    public RunReportRequest Clone()
    {
        var clone = new RunReportRequest
        {
            Property = Property,
            DimensionFilter = DimensionFilter?.Clone(),
            MetricFilter = MetricFilter?.Clone(),
            Offset = Offset,
            Limit = Limit,
            CohortSpec = CohortSpec?.Clone(),
            KeepEmptyRows = KeepEmptyRows,
            ReturnPropertyQuota = ReturnPropertyQuota,
        };
        clone.Dimensions.Add(Dimensions.Select(x => x.Clone()));
        clone.Metrics.Add(Metrics.Select(x => x.Clone()));
        clone.DateRanges.Add(DateRanges.Select(x => x.Clone()));
        clone.MetricAggregations.Add(MetricAggregations);
        clone.OrderBys.Add(OrderBys.Select(x => x.Clone()));
        return clone;
    }
}

public sealed class RunRealtimeReportRequest
{
    public string Property { get; set; } = "";
    public RepeatedField<Dimension> Dimensions { get; } = new();
    public RepeatedField<Metric> Metrics { get; } = new();
    public FilterExpression? DimensionFilter { get; set; }
    public FilterExpression? MetricFilter { get; set; }
    public long Limit { get; set; }
    public RepeatedField<MetricAggregation> MetricAggregations { get; } = new();
    public RepeatedField<OrderBy> OrderBys { get; } = new();
    public bool ReturnPropertyQuota { get; set; }
    public RepeatedField<MinuteRange> MinuteRanges { get; } = new();
}

/// <summary>
/// Unlike the library's message, this class has no Clone and lacks fields such as CurrencyCode and
/// CohortSpec.
/// </summary>
public sealed class RunPivotReportRequest
{
    public string Property { get; set; } = "";
    public RepeatedField<Dimension> Dimensions { get; } = new();
    public RepeatedField<Metric> Metrics { get; } = new();
    public RepeatedField<DateRange> DateRanges { get; } = new();
    public RepeatedField<Pivot> Pivots { get; } = new();
    public FilterExpression? DimensionFilter { get; set; }
    public FilterExpression? MetricFilter { get; set; }
    public bool KeepEmptyRows { get; set; }
    public bool ReturnPropertyQuota { get; set; }
}

public sealed class BatchRunReportsRequest
{
    public string Property { get; set; } = "";
    public RepeatedField<RunReportRequest> Requests { get; } = new();
}

public sealed class Dimension
{
    public string Name { get; set; } = "";
    public Dimension Clone() => new() { Name = Name };
}

public sealed class Metric
{
    public string Name { get; set; } = "";
    public string Expression { get; set; } = "";
    public bool Invisible { get; set; }
    public Metric Clone() => new() { Name = Name, Expression = Expression, Invisible = Invisible };
}

public sealed class DateRange
{
    public string StartDate { get; set; } = "";
    public string EndDate { get; set; } = "";
    public string Name { get; set; } = "";
    public DateRange Clone() => new() { StartDate = StartDate, EndDate = EndDate, Name = Name };
}

public sealed class MinuteRange
{
    public string Name { get; set; } = "";
    public int StartMinutesAgo { get; set; }
    public int EndMinutesAgo { get; set; }
}

/// <summary>
/// This stub lacks the library's Count member, which has the value 4.
/// </summary>
public enum MetricAggregation
{
    Unspecified = 0,
    Total = 1,
    Minimum = 5,
    Maximum = 6,
}

public sealed class Pivot
{
    public RepeatedField<string> FieldNames { get; } = new();
    public RepeatedField<OrderBy> OrderBys { get; } = new();
    public long Offset { get; set; }
    public long Limit { get; set; }
}

public sealed class CohortSpec
{
    public RepeatedField<Cohort> Cohorts { get; } = new();
    public CohortsRange? CohortsRange { get; set; }

    public CohortSpec Clone()
    {
        var clone = new CohortSpec { CohortsRange = CohortsRange?.Clone() };
        clone.Cohorts.Add(Cohorts.Select(x => x.Clone()));
        return clone;
    }
}

public sealed class Cohort
{
    public string Name { get; set; } = "";
    public string Dimension { get; set; } = "";
    public DateRange? DateRange { get; set; }
    public Cohort Clone() => new() { Name = Name, Dimension = Dimension, DateRange = DateRange?.Clone() };
}

public sealed class CohortsRange
{
    public Types.Granularity Granularity { get; set; }
    public int StartOffset { get; set; }
    public int EndOffset { get; set; }
    public CohortsRange Clone() => new() { Granularity = Granularity, StartOffset = StartOffset, EndOffset = EndOffset };

    public static class Types
    {
        public enum Granularity
        {
            Unspecified = 0,
            Daily = 1,
            Weekly = 2,
            Monthly = 3,
        }
    }
}
