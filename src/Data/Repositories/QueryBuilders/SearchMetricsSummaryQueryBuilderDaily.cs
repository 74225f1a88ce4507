/*
 * Daily form of the site summary. Base carries each row's Date, and the window tests are inclusive
 * BETWEEN ranges.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class SearchMetricsSummaryQueryBuilderDaily : SearchMetricsSummaryQueryBuilder
{
    protected override string TableName => "tblDorvatixAiToolsGscPageKeyword";
    protected override string SelectDateColumns() => $"pk.[{nameof(GscPageKeyword.Date)}]";
    protected override string BuildCurrentCondition(string alias = "") =>
        $"[{nameof(GscPageKeyword.Date)}] BETWEEN @currentFrom AND @currentTo";

    protected override string BuildPreviousCondition(string alias = "") =>
        $"[{nameof(GscPageKeyword.Date)}] BETWEEN @previousFrom AND @previousTo";

    /// <summary>
    /// Limits Base to previousFrom through currentTo so that one scan covers both windows.
    /// </summary>
    protected override string BuildBaseWhereCondition() =>
        $"pk.[{nameof(GscPageKeyword.Date)}] BETWEEN @previousFrom AND @currentTo";
}
