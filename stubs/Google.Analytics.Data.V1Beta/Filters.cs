// Stand-in for the filter and order-by messages of Google.Analytics.Data.V1Beta (the GA4 Data API
// client library, not served here). The one-of fields are plain properties; unset ones are null.
using Google.Protobuf.Collections;

namespace Google.Analytics.Data.V1Beta;

/// <summary>
/// Mutable request messages for dimension and metric filters and for report ordering, each with a
/// Clone that copies its nested messages and repeated fields member by member.
/// </summary>
public sealed class FilterExpression
{
    public FilterExpressionList? AndGroup { get; set; }
    public FilterExpressionList? OrGroup { get; set; }
    public FilterExpression? NotExpression { get; set; }
    public Filter? Filter { get; set; }

    public FilterExpression Clone() => new()
    {
        AndGroup = AndGroup?.Clone(),
        OrGroup = OrGroup?.Clone(),
        NotExpression = NotExpression?.Clone(),
        Filter = Filter?.Clone(),
    };
}

public sealed class FilterExpressionList
{
    public RepeatedField<FilterExpression> Expressions { get; } = new();

    public FilterExpressionList Clone()
    {
        var clone = new FilterExpressionList();
        clone.Expressions.Add(Expressions.Select(x => x.Clone()));
        return clone;
    }
}

public sealed class Filter
{
    /// <summary>
    /// Assigning null is accepted here, while the library's generated string setters throw
    /// ArgumentNullException.
    /// </summary>
    public string FieldName { get; set; } = "";
    public Types.StringFilter? StringFilter { get; set; }
    public Types.InListFilter? InListFilter { get; set; }
    /// <summary>
    /// The library's Filter also offers a between filter, which this stub lacks.
    /// </summary>
    public Types.NumericFilter? NumericFilter { get; set; }

    public Filter Clone() => new()
    {
        FieldName = FieldName,
        StringFilter = StringFilter?.Clone(),
        InListFilter = InListFilter?.Clone(),
        NumericFilter = NumericFilter?.Clone(),
    };

    public static class Types
    {
        public sealed class StringFilter
        {
            public Types.MatchType MatchType { get; set; }
            public string Value { get; set; } = "";
            public bool CaseSensitive { get; set; }
            public StringFilter Clone() => new() { MatchType = MatchType, Value = Value, CaseSensitive = CaseSensitive };

            public static class Types
            {
                public enum MatchType
                {
                    Unspecified = 0,
                    Exact = 1,
                    BeginsWith = 2,
                    EndsWith = 3,
                    Contains = 4,
                    FullRegexp = 5,
                    PartialRegexp = 6,
                }
            }
        }

        public sealed class InListFilter
        {
            public RepeatedField<string> Values { get; } = new();
            public bool CaseSensitive { get; set; }

            public InListFilter Clone()
            {
                var clone = new InListFilter { CaseSensitive = CaseSensitive };
                clone.Values.Add(Values);
                return clone;
            }
        }

        public sealed class NumericFilter
        {
            public Types.Operation Operation { get; set; }
            public NumericValue? Value { get; set; }
            public NumericFilter Clone() => new() { Operation = Operation, Value = Value?.Clone() };

            public static class Types
            {
                public enum Operation
                {
                    /// <summary>
                    /// The library's Operation also defines Equal = 1, which is missing here; a
                    /// value of 1 cast to this enum still reaches the engine's equality branch.
                    /// </summary>
                    Unspecified = 0,
                    LessThan = 2,
                    LessThanOrEqual = 3,
                    GreaterThan = 4,
                    GreaterThanOrEqual = 5,
                }
            }
        }
    }
}

public sealed class NumericValue
{
    public long Int64Value { get; set; }
    public double DoubleValue { get; set; }
    public NumericValue Clone() => new() { Int64Value = Int64Value, DoubleValue = DoubleValue };
}

public sealed class OrderBy
{
    public bool Desc { get; set; }
    public Types.MetricOrderBy? Metric { get; set; }
    public Types.DimensionOrderBy? Dimension { get; set; }
    public Types.PivotOrderBy? Pivot { get; set; }

    public OrderBy Clone() => new() { Desc = Desc, Metric = Metric?.Clone(), Dimension = Dimension?.Clone(), Pivot = Pivot?.Clone() };

    public static class Types
    {
        public sealed class MetricOrderBy
        {
            public string MetricName { get; set; } = "";
            public MetricOrderBy Clone() => new() { MetricName = MetricName };
        }

        public sealed class DimensionOrderBy
        {
            public string DimensionName { get; set; } = "";
            public Types.OrderType OrderType { get; set; }
            public DimensionOrderBy Clone() => new() { DimensionName = DimensionName, OrderType = OrderType };

            public static class Types
            {
                public enum OrderType
                {
                    Unspecified = 0,
                    Alphanumeric = 1,
                    CaseInsensitiveAlphanumeric = 2,
                    Numeric = 3,
                }
            }
        }

        public sealed class PivotOrderBy
        {
            public string MetricName { get; set; } = "";
            public RepeatedField<Types.PivotSelection> PivotSelections { get; } = new();

            public PivotOrderBy Clone()
            {
                var clone = new PivotOrderBy { MetricName = MetricName };
                clone.PivotSelections.Add(PivotSelections.Select(x => x.Clone()));
                return clone;
            }

            public static class Types
            {
                public sealed class PivotSelection
                {
                    public string DimensionName { get; set; } = "";
                    public string DimensionValue { get; set; } = "";
                    public PivotSelection Clone() => new() { DimensionName = DimensionName, DimensionValue = DimensionValue };
                }
            }
        }
    }
}
