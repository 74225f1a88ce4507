/*
 * Builds an averaged position query for a set of pages passed as a table-valued parameter, limited
 * to one site and a date window. Build stacks the subclass pieces in a fixed order: select list,
 * FROM and joins, site condition, date filter, GROUP BY and ORDER BY.
 */
using System.Text;
using Dorvatix.CMS.AiAssistant.Data.Tvp;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

/// <summary>
/// SQL builder for retrieving GSC page position data, supporting both daily and periodic data storage.
/// </summary>
internal abstract class GscPagePositionQueryBuilder
{
	protected const string PageIdsParameterName = "PageIds";

	protected abstract string BuildSelect();
	protected abstract string BuildFromClause();
	protected abstract string BuildDateFilter(DateTime fromDate, DateTime toDate);
	protected abstract string BuildGroupBy();
	protected abstract string BuildOrderBy();

	public ValueTuple<StringBuilder, Dictionary<string, object>> Build(Guid siteMappingId, DateTime fromDate, DateTime toDate, TvpData pageIdsTvp)
	{
		var query = new StringBuilder();
		query.AppendLine("SELECT");
		query.AppendLine(BuildSelect());
		query.AppendLine(BuildFromClause());
		// The site condition is always the first condition, so any date filter a subclass returns
		// must begin with AND.
		query.AppendLine("WHERE ");
		query.AppendLine("k.SiteMappingId = @siteMappingId");
		query.AppendLine(BuildDateFilter(fromDate, toDate));
		query.AppendLine(BuildGroupBy());
		query.AppendLine(BuildOrderBy());

		var parameters = new Dictionary<string, object>
		{
			["siteMappingId"] = siteMappingId,
			["fromDate"] = fromDate,
			["toDate"] = toDate,
			[PageIdsParameterName] = pageIdsTvp
		};

		return new ValueTuple<StringBuilder, Dictionary<string, object>>(query, parameters);
	}
}
