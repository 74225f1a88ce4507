/*
 * A search-console keyword for one site mapping, stored with a hash of its text; the hash defaults
 * to an empty array, not null.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class GscKeyword : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsGscKeyword";

    public Guid SiteMappingId { get; set; }
    public string Keyword { get; set; } = string.Empty;
    public byte[] KeywordHash { get; set; } = [];
}
