/*
 * Daily variant of the position query. It returns one row per page per date, averages position
 * over all rows for that page and day, and orders by page and then by date.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

/// <summary>
/// SQL builder for retrieving GSC page position data in daily mode.
/// </summary>
internal class GscPagePositionQueryBuilderDaily : GscPagePositionQueryBuilder
{
	/// <summary>
	/// Casting to DECIMAL(18,4) before AVG makes the mean a decimal value, so an integer-typed
	/// column would not be rounded down to a whole number.
	/// </summary>
	protected override string BuildSelect() =>
		$@"
            pk.GscPageId,
            pk.[{GscConstants.ColumnDate}],
            AVG(CAST(pk.Position AS DECIMAL(18,4))) AS {GscConstants.ColumnPosition}";

	protected override string BuildFromClause() =>
		$@"
            FROM {GscConstants.TableNameKeywordPage} pk
            INNER JOIN @PageIds ids
                ON ids.ID = pk.GscPageId
            INNER JOIN {GscConstants.TableNameGscPage} k
                ON pk.GscPageId = k.Id";

	protected override string BuildDateFilter(DateTime fromDate, DateTime toDate) =>
		$@"
            AND pk.[{GscConstants.ColumnDate}] BETWEEN @fromDate AND @toDate";

	protected override string BuildGroupBy() =>
		$@"
            GROUP BY 
                pk.GscPageId,
                pk.[{GscConstants.ColumnDate}]";

	protected override string BuildOrderBy() =>
		$@"
            ORDER BY 
                pk.GscPageId,
                pk.[{GscConstants.ColumnDate}];";
}
