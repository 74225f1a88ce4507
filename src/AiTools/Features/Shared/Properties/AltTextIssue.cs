/*
 * Describes one image missing alt text: the content it resolved to, if any, and the link it came
 * from.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

internal class AltTextIssue
{
    public ContentReference? ContentReference { get; set; }
    public string SourceContentLink { get; set; } = string.Empty;
}
