/*
 * One day's Google Analytics view count for a search-console page, keyed by GscPageId.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class GaPageViews : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsGaPageViews";

    public Guid GscPageId { get; set; }
    public DateTime Date { get; set; }
    public decimal Views { get; set; }
}
