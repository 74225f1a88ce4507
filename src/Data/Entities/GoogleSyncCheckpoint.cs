/*
 * A row tying one site mapping to a date range, a period type and a service type, kept in the
 * Google sync checkpoint table.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class GoogleSyncCheckpoint : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsGoogleSyncCheckpoint";

    public Guid SiteMappingId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int PeriodType { get; set; }
    public int ServiceType { get; set; }
}
