/*
 * Builds the per-range keyword summary query from stored period aggregates instead of daily rows.
 * Each override swaps a date column, date filter, group-by or position expression into the shared
 * base query. Build then adds the period-type parameter that the extra WHERE line refers to.
 */
using System.Text;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

/// <summary>
/// SQL builder for retrieving aggregated GSC keyword summary grouped by range in periodic mode.
/// </summary>
internal class GscKeywordSummaryByRangeQueryBuilderPeriodic : GscKeywordSummaryByRangeQueryBuilder
{
	private readonly GscPeriodType periodType;

	public GscKeywordSummaryByRangeQueryBuilderPeriodic(GscPeriodType periodType)
	{
		this.periodType = periodType;
	}

	protected override string TableName => GscConstants.TableNameKeywordPagePeriodic;

	protected override string BuildDateSelect() =>
	@$"pk.[{GscConstants.ColumnStartDate}],
pk.[{GscConstants.ColumnEndDate}]";

	protected override string BuildDateGroupBy() =>
		$"pk.[{GscConstants.ColumnStartDate}], pk.[{GscConstants.ColumnEndDate}]";

	protected override string BuildDateFilter(string alias, string fromParam, string toParam) =>
		$"{alias}.[{GscConstants.ColumnStartDate}] >= @{fromParam} " +
		$"AND {alias}.[{GscConstants.ColumnEndDate}] <= @{toParam}";

	protected override string GetPositionExpression(string alias) =>
		$"AVG(CAST({alias}.{GscConstants.ColumnPosition} AS DECIMAL(18,4)))";

	protected override void AppendAdditionalWhere(StringBuilder sb) =>
		sb.AppendLine("    AND pk.PeriodType = @PeriodType");

	/// <summary>
	/// This overrides the base Build, so PeriodType is added also when Build is called through the
	/// base type. The SQL text itself is taken unchanged from the base.
	/// </summary>
	public override ValueTuple<string, Dictionary<string, object>> Build(Guid siteMappingId, DateTime currentFrom, DateTime currentTo)
	{
		var result = base.Build(siteMappingId, currentFrom, currentTo);
		var sql = result.Item1;
		var parameters = result.Item2;

		parameters["PeriodType"] = (int)periodType;

		return new ValueTuple<string, Dictionary<string, object>>(sql, parameters);
	}
}
