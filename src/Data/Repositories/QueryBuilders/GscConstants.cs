/*
 * Names the query builders write into their SQL: the GSC tables (from the entities' TableName),
 * the entity columns they read (each equal to its property name), the aliases of the computed
 * columns (each equal to the property of the projection the rows map to, e.g. GscPageAggregate),
 * the CTE names and the parameter names (the keys of the builders' parameter dictionaries).
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

/// <summary>
/// Keeps the SQL identifiers in one place. Column constants built with nameof follow the entity
/// properties, so renaming a property renames the column in every query, and the database column
/// has to match.
/// </summary>
internal static class GscConstants
{
	/// <summary>
	/// Table names are taken from each entity's TableName constant, so a table rename needs only
	/// one change.
	/// </summary>
	public const string TableNameGscPage = GscPage.TableName;
	public const string TableNameKeywordPage = GscPageKeyword.TableName;
	public const string TableNameKeywordPagePeriodic = GscPageKeywordPeriodic.TableName;
	/// <summary>
	/// The two page-view tables are named from the GaPageViews entities.
	/// </summary>
	public const string TableNamePageViews = GaPageViews.TableName;
	public const string TableNamePageViewsPeriodic = GaPageViewsPeriodic.TableName;

	/// <summary>
	/// Id is taken from BaseEntity rather than from one particular entity.
	/// </summary>
	public const string ColumnId = nameof(BaseEntity.Id);
	public const string ColumnSiteMappingId = nameof(GscPage.SiteMappingId);
	/// <summary>
	/// The constant is called ColumnPageUrl, but the text it writes is "Url".
	/// </summary>
	public const string ColumnPageUrl = nameof(GscPage.Url);
	public const string ColumnGscPageId = nameof(GscPageKeyword.GscPageId);
	public const string ColumnGscKeywordId = nameof(GscPageKeyword.GscKeywordId);
	public const string ColumnClicks = nameof(GscPageKeyword.Clicks);
	public const string ColumnImpressions = nameof(GscPageKeyword.Impressions);
	public const string ColumnPosition = nameof(GscPageKeyword.Position);
	/// <summary>
	/// Date is named from GscPageKeyword, while StartDate, EndDate and PeriodType are named from
	/// the periodic entity.
	/// </summary>
	public const string ColumnDate = nameof(GscPageKeyword.Date);
	public const string ColumnStartDate = nameof(GscPageKeywordPeriodic.StartDate);
	public const string ColumnEndDate = nameof(GscPageKeywordPeriodic.EndDate);
	public const string ColumnPeriodType = nameof(GscPageKeywordPeriodic.PeriodType);
	public const string ColumnViews = nameof(GaPageViews.Views);

	/// <summary>
	/// From here on the names are literal strings, not nameof values. Changing one means also
	/// changing the matching property on the projection the rows map to.
	/// </summary>
	public const string ColumnIsCurrent = "IsCurrent";
	public const string ColumnIsPrevious = "IsPrevious";
	public const string ColumnHasCurrentData = "HasCurrentData";
	public const string ColumnClicksTotal = "ClicksTotal";
	public const string ColumnImpressionsTotal = "ImpressionsTotal";
	public const string ColumnCtrTotal = "CtrTotal";
	public const string ColumnPositionTotal = "PositionTotal";
	public const string ColumnViewsTotal = "ViewsTotal";
	public const string ColumnPreviousClicks = "PreviousClicks";
	public const string ColumnPreviousImpressions = "PreviousImpressions";
	public const string ColumnPreviousCtr = "PreviousCtr";
	public const string ColumnPreviousPosition = "PreviousPosition";
	public const string ColumnPreviousViews = "PreviousViews";
	public const string ColumnClicksDifference = "ClicksDifference";
	public const string ColumnImpressionsDifference = "ImpressionsDifference";
	public const string ColumnCtrDifference = "CtrDifference";
	public const string ColumnPositionDifference = "PositionDifference";
	public const string ColumnViewsDifference = "ViewsDifference";
	public const string ColumnMatchingGroups = "MatchingGroups";
	public const string ColumnFilteredClicksTotal = "FilteredClicksTotal";
	public const string ColumnFilteredImpressionsTotal = "FilteredImpressionsTotal";
	public const string ColumnFilteredPreviousClicksTotal = "FilteredPreviousClicksTotal";
	public const string ColumnFilteredPreviousImpressionsTotal = "FilteredPreviousImpressionsTotal";

	/// <summary>
	/// CTE names are written both where each CTE is declared and where it is referenced, so both
	/// places must use these constants.
	/// </summary>
	public const string CteBaseData = "BaseData";
	public const string CteGscPageAggregation = "GscPageAggregation";
	public const string CtePageViews = "PageViews";

	/// <summary>
	/// Spelled exactly as shown. Each key must match the @ name the builder writes into the SQL, so
	/// SiteMappingId keeps its capital S while the others start lower-case.
	/// </summary>
	public const string ParamSiteMappingId = "SiteMappingId";
	public const string ParamGscKeywordId = "gscKeywordId";
	/// <summary>
	/// Paired with ParamCurrentTo, while ParamPreviousFrom and ParamPreviousTo form the second
	/// pair.
	/// </summary>
	public const string ParamCurrentFrom = "currentFrom";
	public const string ParamCurrentTo = "currentTo";
	public const string ParamPreviousFrom = "previousFrom";
	public const string ParamPreviousTo = "previousTo";
}
