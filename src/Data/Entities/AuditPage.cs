/*
 * Stored record of an audited page, holding its content id, language and provider name.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class AuditPage : BaseEntity
{
    public const string TableName = "tblDorvatixAiAuditPage";

    public int PageId { get; set; }
    public string? Language { get; set; }
    public string? ProviderName { get; set; }
}
