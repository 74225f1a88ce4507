/*
 * Supplies the daily-row CTEs for the page aggregation query. Each day's page row is flagged
 * current or previous by inclusive BETWEEN tests on its date. Page views are summed per page and
 * per period, and an optional keyword CTE lists the pages that used a keyword.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

/// <summary>
/// SQL builder for retrieving aggregated GSC data grouped by page in daily mode.
/// </summary>
internal class GscPageAggregationQueryBuilderDaily : GscPageAggregationQueryBuilder
{
	/// <summary>
	/// Only rows with GscKeywordId NULL are read, so even with a keyword filter the figures are
	/// page totals, not that keyword's own figures; the keyword only decides which pages appear.
	/// Rows from previousFrom to currentTo are read, so a day in a gap between the two ranges gets
	/// both flags 0 and adds nothing.
	/// </summary>
	protected override string BuildBaseCte(DateTime previousFrom, DateTime previousTo, DateTime currentFrom, DateTime currentTo, Guid? gscKeywordId)
	{
		return $@"
        SELECT
            pk.{GscConstants.ColumnGscPageId},
            pk.{GscConstants.ColumnGscKeywordId},
            pk.{GscConstants.ColumnClicks},
            pk.{GscConstants.ColumnImpressions},
            pk.{GscConstants.ColumnPosition},

            CASE WHEN pk.[{GscConstants.ColumnDate}] BETWEEN @{GscConstants.ParamCurrentFrom} AND @{GscConstants.ParamCurrentTo} THEN 1 ELSE 0 END AS {GscConstants.ColumnIsCurrent},
            CASE WHEN pk.[{GscConstants.ColumnDate}] BETWEEN @{GscConstants.ParamPreviousFrom} AND @{GscConstants.ParamPreviousTo} THEN 1 ELSE 0 END AS {GscConstants.ColumnIsPrevious}

        FROM {GscConstants.TableNameKeywordPage} pk
        INNER JOIN {GscConstants.TableNameGscPage} p ON p.Id = pk.{GscConstants.ColumnGscPageId}
        {(gscKeywordId == null ? string.Empty : $"INNER JOIN {PagesUsingKeywordCteName} puk ON puk.GscPageId = pk.GscPageId")}
        WHERE p.{GscConstants.ColumnSiteMappingId} = @SiteMappingId
          AND pk.{GscConstants.ColumnGscKeywordId} IS NULL
          AND pk.[{GscConstants.ColumnDate}] BETWEEN @{GscConstants.ParamPreviousFrom} AND @{GscConstants.ParamCurrentTo}
        ";
	}

	/// <summary>
	/// DISTINCT keeps one row per page, so joining this CTE in the base CTE never repeats page
	/// rows. The date window comes from the SQL parameters previousFrom and currentTo.
	/// </summary>
	protected override string BuildPagesUsingKeywordCte(DateTime previousFrom, DateTime currentTo, Guid gscKeywordId)
	{
		return
		$@"SELECT DISTINCT pk.{GscConstants.ColumnGscPageId}
    FROM {GscConstants.TableNameKeywordPage} pk
    WHERE pk.{GscConstants.ColumnGscKeywordId} = @{GscConstants.ParamGscKeywordId}
      AND pk.[{GscConstants.ColumnDate}] BETWEEN @{GscConstants.ParamPreviousFrom} AND @{GscConstants.ParamCurrentTo}
        ";
	}

	/// <summary>
	/// Views are summed per page and cast to decimal(18, 2). A page with views in only one period
	/// gets 0 for the other period through ELSE 0.
	/// </summary>
	protected override string BuildPageViewsCte(DateTime previousFrom, DateTime previousTo, DateTime currentFrom, DateTime currentTo)
	{
		return
		$@"
        SELECT
            pv.{GscConstants.ColumnGscPageId},

            CAST(SUM(CASE 
                WHEN pv.{GscConstants.ColumnDate} BETWEEN @{GscConstants.ParamCurrentFrom} AND @{GscConstants.ParamCurrentTo}
                THEN pv.{GscConstants.ColumnViews} ELSE 0 END) AS decimal(18, 2))
            AS {GscConstants.ColumnViewsTotal},

            CAST(SUM(CASE 
                WHEN pv.{GscConstants.ColumnDate} BETWEEN @{GscConstants.ParamPreviousFrom} AND @{GscConstants.ParamPreviousTo}
                THEN pv.{GscConstants.ColumnViews} ELSE 0 END) AS decimal(18, 2))
            AS {GscConstants.ColumnPreviousViews}

        FROM {GscConstants.TableNamePageViews} pv
        INNER JOIN {GscConstants.TableNameGscPage} p 
            ON p.Id = pv.{GscConstants.ColumnGscPageId}

        WHERE p.SiteMappingId = @SiteMappingId
          AND pv.{GscConstants.ColumnDate} BETWEEN @{GscConstants.ParamPreviousFrom} AND @{GscConstants.ParamCurrentTo}

        GROUP BY pv.{GscConstants.ColumnGscPageId}";
	}
}
