/*
 * Periodic form of the site summary over the periodic table. It is limited to one period type,
 * passed as @periodType.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class SearchMetricsSummaryQueryBuilderPeriodic(GscPeriodType periodType) : SearchMetricsSummaryQueryBuilder
{
    private GscPeriodType _type = periodType;

    protected override string TableName => "tblDorvatixAiToolsGscPageKeywordPeriodic";

    protected override void AddCustomParameters(Dictionary<string, object> parameters)
    {
        // The lower-case key matches @periodType in BuildBaseWhereCondition.
        parameters["periodType"] = (int)_type;
    }

    protected override string SelectDateColumns() => $"""
        pk.StartDate,
        pk.EndDate
        """;

    /// <summary>
    /// A period counts in a window only if it starts and ends inside it. A period crossing the
    /// window's edge is not counted there.
    /// </summary>
    protected override string BuildCurrentCondition(string alias = "") => $"""
        StartDate >= @currentFrom
        AND EndDate <= @currentTo
        """;

    protected override string BuildPreviousCondition(string alias = "") => $"""
        StartDate >= @previousFrom
        AND EndDate <= @previousTo
        """;

    /// <summary>
    /// Base keeps only periods of the chosen type that fit within previousFrom to currentTo.
    /// </summary>
    protected override string BuildBaseWhereCondition() => $"""
        pk.PeriodType = @periodType
        AND pk.StartDate >= @previousFrom
        AND pk.EndDate <= @currentTo
        """;
}
