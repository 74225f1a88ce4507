/*
 * Periodic variant of the page metrics query. It reads stored aggregates of one period type,
 * returns each period's start and end dates, and orders the rows by start date.
 */
using System.Text;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal sealed class GscPageMetricsQueryBuilderPeriodic : GscPageMetricsQueryBuilder
{
	private readonly GscPeriodType periodType;

	public GscPageMetricsQueryBuilderPeriodic(GscPeriodType periodType)
	{
		this.periodType = periodType;
	}

	protected override string TableName => GscConstants.TableNameKeywordPagePeriodic;

	protected override string BuildDateSelect()
		=>
		$@"pk.[{GscConstants.ColumnStartDate}],
pk.[{GscConstants.ColumnEndDate}]";

	protected override string BuildDateOrderBy()
		=> $"pk.[{GscConstants.ColumnStartDate}]";

	/// <summary>
	/// A period is returned only if it lies wholly within the range; one that starts before the
	/// range or ends after it is skipped.
	/// </summary>
	protected override string BuildDateFilter(string alias, string fromParam, string toParam)
		=> $"{alias}.[{GscConstants.ColumnStartDate}] >= @{fromParam} " +
		   $"AND {alias}.[{GscConstants.ColumnEndDate}] <= @{toParam}";

	protected override void AppendJoins(StringBuilder sb)
	{
		// Matches each views row to the same page and to the exact start and end dates of the
		// search row.
		sb.AppendLine("LEFT JOIN tblDorvatixAiToolsGaPageViewsPeriodic pv ON pv.GscPageId = pk.GscPageId AND pv.StartDate = pk.StartDate AND pv.EndDate = pk.EndDate");
	}

	protected override string GetPositionColumn(string alias)
		=> $"{alias}.{GscConstants.ColumnPosition}";

	protected override string GetClicksColumn(string alias)
		=> $"{alias}.{GscConstants.ColumnClicks}";

	protected override string GetImpressionsColumn(string alias)
		=> $"{alias}.{GscConstants.ColumnImpressions}";

	protected override void AppendAdditionalWhere(StringBuilder sb)
	{
		// Follows the date filter, hence the leading AND. Its value is added in
		// AddAdditionalParameters.
		sb.AppendLine("AND pk.PeriodType = @PeriodType");
	}

	protected override void AddAdditionalParameters(Dictionary<string, object> parameters)
	{
		parameters[GscConstants.ColumnPeriodType] = (int)periodType;
	}
}
