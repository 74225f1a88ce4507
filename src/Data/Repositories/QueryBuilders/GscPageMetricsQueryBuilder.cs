/*
 * Builds a per-period time series of clicks, impressions and position for one page, taken from
 * page-level rows where GscKeywordId is NULL. Build writes a fixed query skeleton and calls the
 * hooks in a set order. Date columns and metric expressions come first, then AppendJoins after the
 * page join, then the date filter and AppendAdditionalWhere, and finally the ORDER BY.
 */
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

/// <summary>
/// SQL builder for retrieving GSC page metrics over a date range, supporting both daily and periodic data storage.
/// </summary>
internal abstract class GscPageMetricsQueryBuilder
{
	protected abstract string TableName { get; }
	protected abstract string BuildDateSelect();
	protected abstract string BuildDateOrderBy();
	protected abstract string BuildDateFilter(string alias, string fromParam, string toParam);
	protected abstract string GetPositionColumn(string alias);
	protected abstract string GetClicksColumn(string alias);
	protected abstract string GetImpressionsColumn(string alias);

	protected virtual void AppendJoins(StringBuilder sb)
	{
	}

	protected virtual void AppendAdditionalWhere(StringBuilder sb)
	{
	}

	protected virtual void AddAdditionalParameters(Dictionary<string, object> parameters)
	{
	}

	public ValueTuple<string, Dictionary<string, object>> Build(
		Guid siteMappingId,
		Guid gscPageId,
		DateTime currentFrom,
		DateTime currentTo)
	{
		var selectClause = new StringBuilder();
		selectClause.AppendLine("SELECT");
		selectClause.AppendLine($"{BuildDateSelect()},");
		selectClause.AppendLine($"    {GetClicksColumn("pk")} AS {GscConstants.ColumnClicks},");
		selectClause.AppendLine($"    {GetImpressionsColumn("pk")} AS {GscConstants.ColumnImpressions},");
		selectClause.AppendLine($"    {GetPositionColumn("pk")} AS {GscConstants.ColumnPosition}");
		selectClause.AppendLine($"FROM {TableName} pk");
		// Putting SiteMappingId in the ON clause drops any rows whose page id belongs to another
		// site.
		selectClause.AppendLine("INNER JOIN tblDorvatixAiToolsGscPage p");
		selectClause.AppendLine("    ON p.Id = pk.GscPageId");
		selectClause.AppendLine("   AND p.SiteMappingId = @siteMappingId");

		AppendJoins(selectClause);

		selectClause.AppendLine("WHERE");
		selectClause.AppendLine("    pk.GscPageId = @gscPageId");
		selectClause.AppendLine("    AND pk.GscKeywordId IS NULL");
		selectClause.AppendLine($"    AND {BuildDateFilter("pk", GscConstants.ParamCurrentFrom, GscConstants.ParamCurrentTo)}");

		// Runs after the last WHERE condition, so anything appended here must start with AND.
		AppendAdditionalWhere(selectClause);

		selectClause.AppendLine($"ORDER BY {BuildDateOrderBy()};");

		var parameters = new Dictionary<string, object>
		{
			["siteMappingId"] = siteMappingId,
			["gscPageId"] = gscPageId,
			["currentFrom"] = currentFrom,
			["currentTo"] = currentTo
		};

		// Runs after the base keys are set, so a subclass can add new keys or overwrite existing
		// ones.
		AddAdditionalParameters(parameters);

		return new ValueTuple<string, Dictionary<string, object>>(selectClause.ToString(), parameters);
	}
}
