/*
 * Periodic variant of the position query. It returns one row per page per stored period of the
 * configured type, averages position within each period, and orders by page and then by start
 * date.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

/// <summary>
/// SQL builder for retrieving GSC page position data in periodic mode.
/// </summary>
internal class GscPagePositionQueryBuilderPeriodic : GscPagePositionQueryBuilder
{
	private readonly GscPeriodType periodType;

	public GscPagePositionQueryBuilderPeriodic(GscPeriodType periodType)
	{
		this.periodType = periodType;
	}

	protected override string BuildSelect() =>
		$@"
            pk.GscPageId,
            pk.[{GscConstants.ColumnStartDate}],
            pk.[{GscConstants.ColumnEndDate}],
            AVG(pk.{GscConstants.ColumnPosition}) AS {GscConstants.ColumnPosition}";

	protected override string BuildFromClause() =>
		$@"
            FROM {GscConstants.TableNameKeywordPagePeriodic} pk
            INNER JOIN @PageIds ids
                ON ids.ID = pk.GscPageId
            INNER JOIN {GscConstants.TableNameGscPage} k
                ON pk.GscPageId = k.Id";

	/// <summary>
	/// The period type is written into the SQL as an integer literal, so it needs no parameter. A
	/// period is included only if it lies wholly between fromDate and toDate.
	/// </summary>
	protected override string BuildDateFilter(DateTime fromDate, DateTime toDate) =>
		$@"
            AND pk.{GscConstants.ColumnStartDate} >= @fromDate
            AND pk.{GscConstants.ColumnEndDate} <= @toDate
            AND pk.{GscConstants.ColumnPeriodType} = {(int)periodType}";

	/// <summary>
	/// PeriodType appears in GROUP BY even though the filter allows only one value, so it never
	/// splits a group.
	/// </summary>
	protected override string BuildGroupBy() =>
		$@"
            GROUP BY 
                pk.GscPageId,
                pk.[{GscConstants.ColumnStartDate}],
                pk.[{GscConstants.ColumnEndDate}],
                pk.[{GscConstants.ColumnPeriodType}]";

	protected override string BuildOrderBy() =>
		$@"
            ORDER BY 
                pk.GscPageId,
                pk.[{GscConstants.ColumnStartDate}];";
}
