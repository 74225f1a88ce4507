/*
 * Carries a content reference, a URL, or both, as settable properties.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

public class ContentLinkOrUrl
{
    public ContentReference ContentReference { get; set; }
    public string Url { get; set; }
}
