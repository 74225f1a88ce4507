/*
 * Read model of an audited page with its optional primary target keyword. GetContentReference
 * rebuilds the CMS reference to the page from ContentId and ProviderName.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class AuditPageProjected
{
    public Guid Id { get; set; }
    public int ContentId { get; set; }
    public string? Language { get; set; }
    public string? ProviderName { get; set; }
    public Guid? PrimaryTargetKeywordId { get; set; }
    public string? PrimaryTargetKeywordText { get; set; }
    public byte? PrimaryTargetKeywordPriority { get; set; }

    /// <summary>
    /// ProviderName is set on the reference so that it names the same content provider as the
    /// audited page.
    /// </summary>
    public ContentReference GetContentReference()
    {
        return new ContentReference(ContentId)
        {
            ProviderName = ProviderName
        };
    }
}
