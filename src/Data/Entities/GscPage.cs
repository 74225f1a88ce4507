/*
 * A search-console page URL for one site mapping, stored with a hash of the URL; both default to
 * empty values, not null.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class GscPage : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsGscPage";

    public Guid SiteMappingId { get; set; }
    public string Url { get; set; } = string.Empty;
    public byte[] UrlHash { get; set; } = [];
}
