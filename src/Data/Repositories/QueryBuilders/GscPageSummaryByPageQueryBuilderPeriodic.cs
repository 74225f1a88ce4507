/*
 * Periodic form of the page summary query over the periodic keyword table. It is limited to one
 * period type, which Build adds as a parameter after the base has built the SQL.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscPageSummaryByPageQueryBuilderPeriodic(GscPeriodType periodType) : GscPageSummaryByPageQueryBuilder
{
    private GscPeriodType _type = periodType;

    protected override string TableName => "tblDorvatixAiToolsGscPageKeywordPeriodic";
    /// <summary>
    /// A row counts only if its whole span lies inside the window. For example, a row from day 25
    /// to day 31 is left out of a window that ends on day 28. The leading newlines only break the
    /// SQL text.
    /// </summary>
    protected override string BuildDateFilter(string alias, string fromParam, string toParam) =>
        $"\n{alias}.[{nameof(GscPageKeywordPeriodic.StartDate)}] >= @{fromParam}\nAND {alias}.[{nameof(GscPageKeywordPeriodic.EndDate)}] <= @{toParam}";

    protected override string GetClicksColumn(string alias) => alias + ".Clicks";
    protected override string GetImpressionsColumn(string alias) => alias + ".Impressions";
    protected override string GetPositionColumn(string alias) => alias + ".Position";
    protected override string GetKeywordIdColumn(string alias) => alias + ".GscKeywordId";
    protected override string GetPageIdColumn(string alias) => alias + ".GscPageId";
    protected override string BuildAdditionalWhere() => "pk.PeriodType = @PeriodType";

    public override (string Sql, Dictionary<string, object> Parameters) Build(
        Guid siteMappingId,
        Guid gscPageId,
        DateTime currentFrom,
        DateTime currentTo,
        DateTime previousFrom,
        DateTime previousTo)
    {
        (string sql, Dictionary<string, object> parameters) = base.Build(
            siteMappingId,
            gscPageId,
            currentFrom,
            currentTo,
            previousFrom,
            previousTo);

        // The name must match @PeriodType in BuildAdditionalWhere. The enum is sent as its int
        // value.
        parameters["PeriodType"] = (int)_type;

        return (sql, parameters);
    }
}
