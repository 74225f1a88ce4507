/*
 * Views for a search-console page over a StartDate to EndDate range; PeriodType gives which kind
 * of period the row covers.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class GaPageViewsPeriodic : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsGaPageViewsPeriodic";

    public Guid GscPageId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal Views { get; set; }
    public int PeriodType { get; set; }
}
