// Stand-in for the response messages of Google.Analytics.Data.V1Beta (the GA4 Data API client
// library, not served here): plain classes; unset message fields are null.
using Google.Protobuf.Collections;

namespace Google.Analytics.Data.V1Beta;

public sealed class RunReportResponse
{
    public RepeatedField<DimensionHeader> DimensionHeaders { get; } = new();
    public RepeatedField<MetricHeader> MetricHeaders { get; } = new();
    public RepeatedField<Row> Rows { get; } = new();
    public RepeatedField<Row> Totals { get; } = new();
    public RepeatedField<Row> Maximums { get; } = new();
    public RepeatedField<Row> Minimums { get; } = new();
    public int RowCount { get; set; }
    public ResponseMetaData? Metadata { get; set; }
    public PropertyQuota? PropertyQuota { get; set; }
    public string Kind { get; set; } = "";
}

public sealed class RunRealtimeReportResponse
{
    public RepeatedField<DimensionHeader> DimensionHeaders { get; } = new();
    public RepeatedField<MetricHeader> MetricHeaders { get; } = new();
    public RepeatedField<Row> Rows { get; } = new();
    public RepeatedField<Row> Totals { get; } = new();
    public RepeatedField<Row> Maximums { get; } = new();
    public RepeatedField<Row> Minimums { get; } = new();
    public int RowCount { get; set; }
    public PropertyQuota? PropertyQuota { get; set; }
    public string Kind { get; set; } = "";
}

public sealed class RunPivotReportResponse
{
    public RepeatedField<DimensionHeader> DimensionHeaders { get; } = new();
    public RepeatedField<MetricHeader> MetricHeaders { get; } = new();
    public RepeatedField<Row> Rows { get; } = new();
    public ResponseMetaData? Metadata { get; set; }
    public PropertyQuota? PropertyQuota { get; set; }
    public string Kind { get; set; } = "";
}

public sealed class BatchRunReportsResponse
{
    public RepeatedField<RunReportResponse> Reports { get; } = new();
    public string Kind { get; set; } = "";
}

public sealed class DimensionHeader
{
    public string Name { get; set; } = "";
}

public sealed class MetricHeader
{
    public string Name { get; set; } = "";
    public MetricType Type { get; set; }
    public MetricHeader Clone() => new() { Name = Name, Type = Type };
}

/// <summary>
/// The library's MetricType also has members such as TypeMilliseconds, TypeMinutes, TypeHours,
/// TypeStandard and the distance units, none of which can be named with this stub's subset.
/// </summary>
public enum MetricType
{
    Unspecified = 0,
    TypeInteger = 1,
    TypeFloat = 2,
    TypeSeconds = 4,
    TypeCurrency = 9,
}

public sealed class Row
{
    public RepeatedField<DimensionValue> DimensionValues { get; } = new();
    public RepeatedField<MetricValue> MetricValues { get; } = new();
}

public sealed class DimensionValue
{
    public string Value { get; set; } = "";
}

public sealed class MetricValue
{
    public string Value { get; set; } = "";
    public MetricValue Clone() => new() { Value = Value };
}

/// <summary>
/// The library's ResponseMetaData also carries flags such as DataLossFromOtherRow and
/// SubjectToThresholding, which this stub lacks.
/// </summary>
public sealed class ResponseMetaData
{
    public string CurrencyCode { get; set; } = "";
    public string TimeZone { get; set; } = "";
    public ResponseMetaData Clone() => new() { CurrencyCode = CurrencyCode, TimeZone = TimeZone };
}

public sealed class PropertyQuota
{
    public QuotaStatus? TokensPerDay { get; set; }
    public QuotaStatus? TokensPerHour { get; set; }
    public QuotaStatus? ConcurrentRequests { get; set; }
    public QuotaStatus? ServerErrorsPerProjectPerHour { get; set; }
    public QuotaStatus? PotentiallyThresholdedRequestsPerHour { get; set; }
    public QuotaStatus? TokensPerProjectPerHour { get; set; }
}

public sealed class QuotaStatus
{
    public int Consumed { get; set; }
    public int Remaining { get; set; }
}
