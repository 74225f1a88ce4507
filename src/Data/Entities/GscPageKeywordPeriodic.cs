/*
 * Clicks, impressions and optional position for a page over a StartDate to EndDate range,
 * optionally per keyword. This is the periodic counterpart of GscPageKeyword rows, and PeriodType
 * gives the kind of range.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class GscPageKeywordPeriodic : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsGscPageKeywordPeriodic";

    public int Impressions { get; set; }
    public int Clicks { get; set; }
    public decimal? Position { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public Guid GscPageId { get; set; }
    public Guid? GscKeywordId { get; set; }
    public int PeriodType { get; set; }
}
