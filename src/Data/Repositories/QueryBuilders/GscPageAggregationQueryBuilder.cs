/*
 * Builds two SQL queries that share one CTE chain: a per-page row query that compares a current
 * period with a previous one, and a KPI query that totals the same filtered pages. Build resolves
 * the two date ranges and asks the subclass for the base rows, the page views and the optional
 * keyword-filter CTE. It adds the aggregation CTE itself, which splits rows into periods using the
 * IsCurrent and IsPrevious flags that the base CTE must supply. Both queries use one WHERE clause,
 * and the ORDER BY and parameters are returned alongside.
 */
using System.Text;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

/// <summary>
/// SQL builder for retrieving aggregated GSC data grouped by page.
/// </summary>
internal abstract class GscPageAggregationQueryBuilder
{
	/// <summary>
	/// The optional keyword CTE is registered under this name, and subclasses join it by the same
	/// name inside their base CTE.
	/// </summary>
	protected const string PagesUsingKeywordCteName = "pagesUsingKeywordCte";

	/// <summary>
	/// Whitelist of names allowed in the ORDER BY. Every entry is an output column of the row
	/// query, so any of them can be sorted on directly.
	/// </summary>
	private static readonly string[] SortableColumns =
	[
		GscConstants.ColumnPageUrl,
		GscConstants.ColumnClicksTotal,
		GscConstants.ColumnImpressionsTotal,
		GscConstants.ColumnCtrTotal,
		GscConstants.ColumnPositionTotal,
		GscConstants.ColumnViewsTotal,
		GscConstants.ColumnPreviousClicks,
		GscConstants.ColumnPreviousImpressions,
		GscConstants.ColumnPreviousCtr,
		GscConstants.ColumnPreviousPosition,
		GscConstants.ColumnPreviousViews,
		GscConstants.ColumnClicksDifference,
		GscConstants.ColumnImpressionsDifference,
		GscConstants.ColumnCtrDifference,
		GscConstants.ColumnPositionDifference,
		GscConstants.ColumnViewsDifference
	];

	protected abstract string BuildBaseCte(DateTime previousFrom, DateTime previousTo, DateTime currentFrom, DateTime currentTo, Guid? gscKeywordId);
	protected abstract string BuildPageViewsCte(DateTime previousFrom, DateTime previousTo, DateTime currentFrom, DateTime currentTo);
	protected abstract string BuildPagesUsingKeywordCte(DateTime previousFrom, DateTime currentTo, Guid gscKeywordId);

	protected virtual void AddCustomParameters(Dictionary<string, object> parameters)
	{
	}

	public ValueTuple<StringBuilder, Dictionary<string, object>, StringBuilder, string> Build(
		Guid siteMappingId,
		PeriodLength period,
		string? searchText,
		string? sortBy,
		bool sortDesc,
		bool skipNullPositionDifference,
		Guid? gscKeywordId,
		GscAggregateQueryOptions? options = null)
	{
		sortBy = GscHelpers.ProcessSortBy(sortBy);

		var (previousRange, currentRange) = GscHelpers.GetDateRangesFromPeriodLength(period);

		// An explicit CurrentRange in options takes precedence over the range derived from period.
		var comparisonCurrent = options?.CurrentRange ?? currentRange;
		// When CompareToPrevious is false, the previous range is set to the current one. Every
		// current row is then flagged previous too, so all differences come out 0. For example, 40
		// current clicks give PreviousClicks 40 and ClicksDifference 0.
		var comparisonPrevious = options?.CompareToPrevious == false
			? comparisonCurrent
			: options?.PreviousRange ?? previousRange;

		var previousFrom = comparisonPrevious.FromDate;
		var previousTo = comparisonPrevious.ToDate;
		var currentFrom = comparisonCurrent.FromDate;
		var currentTo = comparisonCurrent.ToDate;

		var cb = new CteQueryBuilder();

		// CTE 0: Optional pagesUsingKeywordCte
		if(gscKeywordId != null)
		{
			// Added before the base CTE because the base CTE joins it by name when a keyword id is
			// given. It narrows the result to pages that had rows for that keyword anywhere from
			// previousFrom to currentTo.
			var pagesUsingKeywordCte = BuildPagesUsingKeywordCte(previousFrom, currentTo, gscKeywordId.Value);
			cb.Add(PagesUsingKeywordCteName, pagesUsingKeywordCte);
		}

		// CTE 1: Base data
		var baseCte = BuildBaseCte(previousFrom, previousTo, currentFrom, currentTo, gscKeywordId);
		cb.Add(GscConstants.CteBaseData, baseCte);

		// CTE 2: Aggregation
		var aggregationCte =
		$@"
        SELECT
            {GscConstants.ColumnGscPageId},

            SUM(CASE WHEN {GscConstants.ColumnIsCurrent} = 1 THEN {GscConstants.ColumnClicks} ELSE 0 END) AS ClicksTotal,
            SUM(CASE WHEN {GscConstants.ColumnIsCurrent} = 1 THEN {GscConstants.ColumnImpressions} ELSE 0 END) AS ImpressionsTotal,
            AVG(CASE WHEN {GscConstants.ColumnIsCurrent} = 1 THEN {GscConstants.ColumnPosition} END) AS PositionTotal,

            SUM(CASE WHEN {GscConstants.ColumnIsPrevious} = 1 THEN {GscConstants.ColumnClicks} ELSE 0 END) AS PreviousClicks,
            SUM(CASE WHEN {GscConstants.ColumnIsPrevious} = 1 THEN {GscConstants.ColumnImpressions} ELSE 0 END) AS PreviousImpressions,
            AVG(CASE WHEN {GscConstants.ColumnIsPrevious} = 1 THEN {GscConstants.ColumnPosition} END) AS PreviousPosition,
            CAST(MAX(CASE WHEN {GscConstants.ColumnIsCurrent} = 1 THEN 1 ELSE 0 END) AS bit) AS HasCurrentData

        FROM {GscConstants.CteBaseData}
        GROUP BY {GscConstants.ColumnGscPageId}
        ";

		// Folds each page's rows into one line. SUM with ELSE 0 yields 0 for a period with no
		// rows. AVG has no ELSE, so rows of the other period become NULL and are skipped, and
		// PositionTotal is NULL when the page has no current rows. HasCurrentData is 1 if any row
		// is current.
		cb.Add(GscConstants.CteGscPageAggregation, aggregationCte);

		// CTE 3: Page views
		var pageViewsCte = BuildPageViewsCte(previousFrom, previousTo, currentFrom, currentTo);
		cb.Add(GscConstants.CtePageViews, pageViewsCte);

		// The same WHERE text goes into both queries, so the totals describe exactly the listed
		// pages. CTR is clicks times 100 over impressions, e.g. 5 over 200 gives 2.5, and NULLIF
		// turns 0 impressions into NULL instead of a division error. PositionDifference is
		// previous minus current, so 8.0 to 5.0 gives +3. Views arrive through a LEFT JOIN with
		// ISNULL, so pages without view rows show 0.
		var whereClause = BuildFinalWhereClause(skipNullPositionDifference, searchText, options);

		// SELECT avec calculs
		var selectQuery =
		$@"
        SELECT
            a.{GscConstants.ColumnGscPageId},
            p.{GscConstants.ColumnPageUrl},

            a.{GscConstants.ColumnClicksTotal},
            a.{GscConstants.ColumnImpressionsTotal},
            a.{GscConstants.ColumnHasCurrentData},
            (a.{GscConstants.ColumnClicksTotal} * 1.0 / NULLIF(a.{GscConstants.ColumnImpressionsTotal}, 0)) * 100 AS {GscConstants.ColumnCtrTotal},
            a.{GscConstants.ColumnPositionTotal},

            a.{GscConstants.ColumnPreviousClicks},
            a.{GscConstants.ColumnPreviousImpressions},
            (a.{GscConstants.ColumnPreviousClicks} * 1.0 / NULLIF(a.{GscConstants.ColumnPreviousImpressions}, 0)) * 100 AS {GscConstants.ColumnPreviousCtr},
            a.{GscConstants.ColumnPreviousPosition},

            ISNULL(pv.{GscConstants.ColumnViewsTotal}, 0) AS {GscConstants.ColumnViewsTotal},
            ISNULL(pv.{GscConstants.ColumnPreviousViews}, 0) AS {GscConstants.ColumnPreviousViews},

            (a.{GscConstants.ColumnClicksTotal} - a.{GscConstants.ColumnPreviousClicks}) AS {GscConstants.ColumnClicksDifference},
            (a.{GscConstants.ColumnImpressionsTotal} - a.{GscConstants.ColumnPreviousImpressions}) AS {GscConstants.ColumnImpressionsDifference},
            (a.{GscConstants.ColumnPreviousPosition} - a.{GscConstants.ColumnPositionTotal}) AS {GscConstants.ColumnPositionDifference},
            ((a.{GscConstants.ColumnClicksTotal} * 1.0 / NULLIF(a.{GscConstants.ColumnImpressionsTotal}, 0)) -
            (a.{GscConstants.ColumnPreviousClicks} * 1.0 / NULLIF(a.{GscConstants.ColumnPreviousImpressions}, 0))) * 100 AS {GscConstants.ColumnCtrDifference},
            (ISNULL(pv.{GscConstants.ColumnViewsTotal}, 0) - ISNULL(pv.{GscConstants.ColumnPreviousViews}, 0)) AS {GscConstants.ColumnViewsDifference}

        FROM {GscConstants.CteGscPageAggregation} a
        LEFT JOIN {GscConstants.CtePageViews} pv ON pv.{GscConstants.ColumnGscPageId} = a.{GscConstants.ColumnGscPageId}
        INNER JOIN {GscConstants.TableNameGscPage} p ON p.{GscConstants.ColumnId} = a.{GscConstants.ColumnGscPageId}
        {whereClause}
        ";

		// Totals over the same filtered pages, with no page-views join. COUNT(1) gives the number
		// of matching pages, and COALESCE keeps each sum at 0 rather than NULL when nothing
		// matches.
		var kpiQuery =
		$@"
        SELECT
            COUNT(1) AS {GscConstants.ColumnMatchingGroups},
            COALESCE(SUM(a.{GscConstants.ColumnClicksTotal}), 0) AS {GscConstants.ColumnFilteredClicksTotal},
            COALESCE(SUM(a.{GscConstants.ColumnImpressionsTotal}), 0) AS {GscConstants.ColumnFilteredImpressionsTotal},
            COALESCE(SUM(a.{GscConstants.ColumnPreviousClicks}), 0) AS {GscConstants.ColumnFilteredPreviousClicksTotal},
            COALESCE(SUM(a.{GscConstants.ColumnPreviousImpressions}), 0) AS {GscConstants.ColumnFilteredPreviousImpressionsTotal}
        FROM {GscConstants.CteGscPageAggregation} a
        INNER JOIN {GscConstants.TableNameGscPage} p ON p.{GscConstants.ColumnId} = a.{GscConstants.ColumnGscPageId}
        {whereClause}
        ";

		// These keys match the @ names used in the CTE text. Subclasses add their own keys through
		// AddCustomParameters, which runs after this dictionary is filled.
		var parameters = new Dictionary<string, object>
		{
			["SiteMappingId"] = siteMappingId,
			["currentFrom"] = currentFrom,
			["currentTo"] = currentTo,
			["previousFrom"] = previousFrom,
			["previousTo"] = previousTo
		};

		// Ajouter kwId seulement s'il existe
		if(gscKeywordId != null)
		{
			parameters["gscKeywordId"] = gscKeywordId;
		}

		if(!string.IsNullOrWhiteSpace(searchText))
		{
			// With LiteralSearch, the text goes through EscapeLike and the where clause adds an
			// ESCAPE character. Otherwise the text is used as typed, so any % or _ in it acts as a
			// wildcard. In both cases it is wrapped in %, e.g. blog becomes %blog%, so it matches
			// anywhere in the URL.
			parameters["searchText"] = options?.LiteralSearch == true
				? "%" + GscAggregateQueryFilters.EscapeLike(searchText) + "%"
				: "%" + searchText + "%";
		}

		GscAggregateQueryFilters.AddParameters(parameters, options, 100m);
		AddCustomParameters(parameters);

		// sortBy is resolved against the SortableColumns whitelist, so only known column names
		// reach the ORDER BY. When Resolve returns null, the sort falls back to
		// ImpressionsDifference.
		var sortColumn = SqlSortColumn.Resolve(sortBy, SortableColumns) ?? GscConstants.ColumnImpressionsDifference;
		var sortDirection = sortDesc ? "DESC" : "ASC";
		// CtrTotal is sorted by its formula wrapped in ISNULL, so pages with no impressions sort
		// as 0 rather than as NULL.
		var sortExpression = sortColumn == GscConstants.ColumnCtrTotal
			? "ISNULL((a.ClicksTotal * 1.0 / NULLIF(a.ImpressionsTotal, 0)) * 100, 0)"
			: sortColumn;
		// Every sort except the one by URL adds PageUrl ascending as a tie-breaker, so equal
		// values always come back in the same order.
		var orderByClause = sortColumn == GscConstants.ColumnPageUrl
			? "ORDER BY " + sortColumn + " " + sortDirection
			: "ORDER BY " + sortExpression + " " + sortDirection + ", " + GscConstants.ColumnPageUrl + " ASC";

		// The ORDER BY is returned as a separate string rather than being written into either
		// query.
		return new ValueTuple<StringBuilder, Dictionary<string, object>, StringBuilder, string>(
			new StringBuilder(cb.Build(selectQuery)),
			parameters,
			new StringBuilder(cb.Build(kpiQuery)),
			orderByClause);
	}

	/// <summary>
	/// Collects the filters shared by both queries and joins them with AND. With no filters it
	/// returns an empty string, so no WHERE keyword is emitted.
	/// </summary>
	private static string BuildFinalWhereClause(bool skipNullPositionDifference, string? searchText, GscAggregateQueryOptions? options)
	{
		var conditions = new List<string>();

		if(skipNullPositionDifference)
		{
			// Keeps only pages that have a position in both periods, which is exactly when
			// PositionDifference is not NULL.
			conditions.Add($"a.{GscConstants.ColumnPositionTotal} IS NOT NULL AND a.{GscConstants.ColumnPreviousPosition} IS NOT NULL");
		}

		if(!string.IsNullOrWhiteSpace(searchText))
		{
			// The C# literal '\\' becomes a single backslash, which serves as the SQL escape
			// character.
			conditions.Add(options?.LiteralSearch == true
				? $"p.{GscConstants.ColumnPageUrl} LIKE @searchText ESCAPE '\\'"
				: $"p.{GscConstants.ColumnPageUrl} LIKE @searchText");
		}

		if(options != null)
		{
			var clicksExpression = $"a.{GscConstants.ColumnClicksTotal}";
			var impressionsExpression = $"a.{GscConstants.ColumnImpressionsTotal}";
			// Passes the same percent-scaled CTR formula used for CtrTotal in the select, so CTR
			// filters work on that same scale.
			GscAggregateQueryFilters.AddWhere(
				conditions,
				options,
				clicksExpression,
				impressionsExpression,
				$"({clicksExpression} * 1.0 / NULLIF({impressionsExpression}, 0)) * 100");
		}

		return conditions.Count > 0
			? "WHERE " + string.Join(" AND ", conditions)
			: string.Empty;
	}
}
