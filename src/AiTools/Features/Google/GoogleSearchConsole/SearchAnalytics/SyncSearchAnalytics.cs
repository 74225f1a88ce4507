/*
 * Two row shapes carry search performance figures for a page and an optional search phrase: one
 * for a single day, and one for a stated period. The periodic shape is built from the daily shape
 * by copying its page, phrase and figures, then adding the period bounds and type that the caller
 * supplies.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

public class SitePageKeywordAnalyticModel
{
    public virtual string Page { get; set; }
    public virtual string Keyword { get; set; }
    /// <summary>
    /// This is null when the row was fetched without a date dimension, as period totals are; the
    /// daily sync skips such rows.
    /// </summary>
    public virtual DateTime? Date { get; set; }
    public virtual double? Clicks { get; set; }
    public virtual double? Impressions { get; set; }
    public virtual double? Ctr { get; set; }
    public virtual double? Position { get; set; }
}

public class PeriodicSitePageKeywordAnalyticModel
{
    public virtual string Page { get; set; }
    public virtual string Keyword { get; set; }
    public virtual DateTime StartDate { get; set; }
    public virtual DateTime EndDate { get; set; }
    public virtual GscPeriodType PeriodType { get; set; }
    public virtual double? Clicks { get; set; }
    public virtual double? Impressions { get; set; }
    public virtual double? Ctr { get; set; }
    public virtual double? Position { get; set; }

    /// <summary>
    /// The input's Date is not copied, because startDate and endDate take its place, so one model
    /// covers the whole period.
    /// </summary>
    public static PeriodicSitePageKeywordAnalyticModel Create(SitePageKeywordAnalyticModel input, DateTime startDate, DateTime endDate, GscPeriodType periodType) =>
        new PeriodicSitePageKeywordAnalyticModel
        {
            Page = input.Page,
            Clicks = input.Clicks,
            Ctr = input.Ctr,
            Impressions = input.Impressions,
            Position = input.Position,
            PeriodType = periodType,
            StartDate = startDate,
            EndDate = endDate,
            Keyword = input.Keyword
        };
}
