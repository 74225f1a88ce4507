/*
 * Daily variant of the page metrics query. It returns one row per stored date, filters with an
 * inclusive BETWEEN, orders by date, and reads clicks, impressions and position straight from each
 * row.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal sealed class GscPageMetricsQueryBuilderDaily : GscPageMetricsQueryBuilder
{
	protected override string TableName => GscConstants.TableNameKeywordPage;

	protected override string BuildDateSelect()
		=> $"pk.[{GscConstants.ColumnDate}]";

	protected override string BuildDateOrderBy()
		=> $"pk.[{GscConstants.ColumnDate}]";

	/// <summary>
	/// BETWEEN includes both ends, so a row dated exactly currentTo is returned.
	/// </summary>
	protected override string BuildDateFilter(string alias, string fromParam, string toParam)
		=> $"{alias}.[{GscConstants.ColumnDate}] BETWEEN @{fromParam} AND @{toParam}";

	protected override string GetPositionColumn(string alias)
		=> $"{alias}.{GscConstants.ColumnPosition}";

	protected override string GetClicksColumn(string alias)
		=> $"{alias}.{GscConstants.ColumnClicks}";

	protected override string GetImpressionsColumn(string alias)
		=> $"{alias}.{GscConstants.ColumnImpressions}";
}
