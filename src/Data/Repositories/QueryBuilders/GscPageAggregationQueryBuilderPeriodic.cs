/*
 * Supplies the periodic-table CTEs for the page aggregation query, reading stored aggregates of
 * one period type instead of daily rows. A stored period counts toward a range only if it lies
 * wholly inside that range. The period type is bound through a parameter that AddCustomParameters
 * adds after the base class has filled its own keys.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

/// <summary>
/// SQL builder for retrieving aggregated GSC data grouped by page in periodic mode.
/// </summary>
internal class GscPageAggregationQueryBuilderPeriodic : GscPageAggregationQueryBuilder
{
	/// <summary>
	/// Set at construction and used only as the value of the period-type parameter, so one instance
	/// always reads a single period type.
	/// </summary>
	private readonly GscPeriodType periodType;

	public GscPageAggregationQueryBuilderPeriodic(GscPeriodType periodType)
	{
		this.periodType = periodType;
	}

	/// <summary>
	/// A stored row is current only when StartDate &gt;= currentFrom and EndDate &lt;= currentTo.
	/// For example, with previous days 1 to 14 and current days 15 to 28, a week from 12 to 18
	/// passes the outer filter but falls in neither range. It gets both flags 0 and is ignored. As
	/// in daily mode, only page-level rows with GscKeywordId NULL are read.
	/// </summary>
	protected override string BuildBaseCte(DateTime previousFrom, DateTime previousTo, DateTime currentFrom, DateTime currentTo, Guid? gscKeywordId)
	{
		return
		$@"
        SELECT
            pk.{GscConstants.ColumnGscPageId},
            pk.{GscConstants.ColumnGscKeywordId},
            pk.{GscConstants.ColumnClicks},
            pk.{GscConstants.ColumnImpressions},
            pk.{GscConstants.ColumnPosition},

            CASE 
                 WHEN pk.{GscConstants.ColumnStartDate} >= @{GscConstants.ParamCurrentFrom}
                 AND pk.{GscConstants.ColumnEndDate} <= @{GscConstants.ParamCurrentTo}
                THEN 1 ELSE 0 
            END AS {GscConstants.ColumnIsCurrent},

            CASE 
                 WHEN pk.{GscConstants.ColumnStartDate} >= @{GscConstants.ParamPreviousFrom}
                 AND pk.{GscConstants.ColumnEndDate} <= @{GscConstants.ParamPreviousTo}
                THEN 1 ELSE 0 
            END AS {GscConstants.ColumnIsPrevious}

        FROM {GscConstants.TableNameKeywordPagePeriodic} pk
        INNER JOIN {GscConstants.TableNameGscPage} p ON p.Id = pk.{GscConstants.ColumnGscPageId}
        {(gscKeywordId == null ? string.Empty : $"INNER JOIN {PagesUsingKeywordCteName} puk ON puk.GscPageId = pk.GscPageId")}
        WHERE p.{GscConstants.ColumnSiteMappingId} = @siteMappingId
          AND pk.{GscConstants.ColumnGscKeywordId} IS NULL
          AND pk.{GscConstants.ColumnPeriodType} = @{GscConstants.ColumnPeriodType}
      AND pk.{GscConstants.ColumnStartDate} >= @{GscConstants.ParamPreviousFrom}
      AND pk.{GscConstants.ColumnEndDate} <= @{GscConstants.ParamCurrentTo}
        
        ";
	}

	/// <summary>
	/// Views come from the periodic views table with the same whole-period containment test and
	/// period-type filter, so views and search figures cover the same periods.
	/// </summary>
	protected override string BuildPageViewsCte(DateTime previousFrom, DateTime previousTo, DateTime currentFrom, DateTime currentTo)
	{
		return
			$@"
    SELECT
        pv.{GscConstants.ColumnGscPageId},

        CAST(SUM(CASE 
            WHEN pv.{GscConstants.ColumnStartDate} >= @{GscConstants.ParamCurrentFrom}
             AND pv.{GscConstants.ColumnEndDate} <= @{GscConstants.ParamCurrentTo}
            THEN pv.{GscConstants.ColumnViews} ELSE 0 END) AS decimal(18, 2))
        AS {GscConstants.ColumnViewsTotal},

        CAST(SUM(CASE 
            WHEN pv.{GscConstants.ColumnStartDate} >= @{GscConstants.ParamPreviousFrom}
             AND pv.{GscConstants.ColumnEndDate} <= @{GscConstants.ParamPreviousTo}
            THEN pv.{GscConstants.ColumnViews} ELSE 0 END) AS decimal(18, 2))
        AS {GscConstants.ColumnPreviousViews}

    FROM {GscConstants.TableNamePageViewsPeriodic} pv
    INNER JOIN {GscConstants.TableNameGscPage} p 
        ON p.Id = pv.{GscConstants.ColumnGscPageId}

    WHERE p.SiteMappingId = @{GscConstants.ParamSiteMappingId}
      AND pv.{GscConstants.ColumnStartDate} >= @{GscConstants.ParamPreviousFrom}
      AND pv.{GscConstants.ColumnEndDate} <= @{GscConstants.ParamCurrentTo}
      AND pv.{GscConstants.ColumnPeriodType} = @{GscConstants.ColumnPeriodType}


    GROUP BY pv.{GscConstants.ColumnGscPageId}";
	}
	/// <summary>
	/// Lists each page once if it has a row for the keyword, of the same period type, lying inside
	/// the combined window from previousFrom to currentTo.
	/// </summary>
	protected override string BuildPagesUsingKeywordCte(DateTime previousFrom, DateTime currentTo, Guid gscKeywordId)
	{
		return
		$@"SELECT DISTINCT pk.{GscConstants.ColumnGscPageId}
    FROM {GscConstants.TableNameKeywordPagePeriodic} pk
    WHERE pk.{GscConstants.ColumnGscKeywordId} = @{GscConstants.ParamGscKeywordId}
      AND pk.{GscConstants.ColumnPeriodType} = @{GscConstants.ColumnPeriodType}
      AND pk.{GscConstants.ColumnStartDate} >= @{GscConstants.ParamPreviousFrom}
      AND pk.{GscConstants.ColumnEndDate} <= @{GscConstants.ParamCurrentTo}
        ";
	}

	/// <summary>
	/// The key is the column constant because the SQL text above uses that same constant as the
	/// parameter name.
	/// </summary>
	protected override void AddCustomParameters(Dictionary<string, object> parameters)
	{
		parameters[GscConstants.ColumnPeriodType] = (int)periodType;
	}
}
