/*
 * Daily form of the page summary query. It reads one row per date from the daily keyword table,
 * uses plain column names under the alias and adds no extra filter.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscPageSummaryByPageQueryBuilderDaily : GscPageSummaryByPageQueryBuilder
{
    protected override string TableName => "tblDorvatixAiToolsGscPageKeyword";
    /// <summary>
    /// BETWEEN includes both ends, so a row dated on currentTo is counted.
    /// </summary>
    protected override string BuildDateFilter(string alias, string fromParam, string toParam) =>
        $"{alias}.[{nameof(GscPageKeyword.Date)}] BETWEEN @{fromParam} AND @{toParam}";

    protected override string GetClicksColumn(string alias) => alias + ".Clicks";
    protected override string GetImpressionsColumn(string alias) => alias + ".Impressions";
    protected override string GetPositionColumn(string alias) => alias + ".Position";
    protected override string GetKeywordIdColumn(string alias) => alias + ".GscKeywordId";
    protected override string GetPageIdColumn(string alias) => alias + ".GscPageId";
    protected override string? BuildAdditionalWhere() => null;
}
