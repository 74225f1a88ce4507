/*
 * Gives the keyword aggregation the periodic table and period-overlap tests, and limits rows to
 * one period type passed as @periodType.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscKeywordAggregationQueryBuilderPeriodic : GscKeywordAggregationQueryBuilder
{
    private GscPeriodType _periodType;

    public GscKeywordAggregationQueryBuilderPeriodic(GscPeriodType periodType)
    {
        _periodType = periodType;
    }

    protected override string TableName => "tblDorvatixAiToolsGscPageKeywordPeriodic";

    protected override void AddCustomParameters(Dictionary<string, object> parameters)
    {
        parameters["periodType"] = (int)_periodType;
    }

    protected override string SelectDateColumns()
    {
        return @"
        pk.StartDate,
        pk.EndDate";
    }

    /// <summary>
    /// A period counts as current when it overlaps the range at all, not only when it lies inside
    /// it. A period that ends two days into the range is included in full.
    /// </summary>
    protected override string BuildIsCurrentCondition()
    {
        return @"
        pk.StartDate <= @currentTo
        AND pk.EndDate >= @currentFrom";
    }

    protected override string BuildIsPreviousCondition()
    {
        return @"
        pk.StartDate <= @previousTo
        AND pk.EndDate >= @previousFrom";
    }

    /// <summary>
    /// Keeps rows of the chosen period type that overlap the span from previousFrom to currentTo.
    /// </summary>
    protected override string BuildBaseWhereCondition()
    {
        return @"
        pk.PeriodType = @periodType
        AND pk.StartDate <= @currentTo
        AND pk.EndDate >= @previousFrom";
    }
}
