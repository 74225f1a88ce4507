/*
 * One normal page on which a block or media item is used: the page (Container) and the path from
 * the page down to the item, outermost first (SourceSearchContents).
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal class ContentOccurrence
{
    public IContent Container { get; set; } = null!;
    public List<IContent> SourceSearchContents { get; set; } = [];
}
