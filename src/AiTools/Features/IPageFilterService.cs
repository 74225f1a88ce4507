/*
 * Finds content references matching a search text or URL, optionally limited to one site and
 * language.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features;

public interface IPageFilterService
{
    Task<IEnumerable<ContentReference>> FilterByUrlAsync(string searchTextOrUrl, Guid? siteDefinitionId = null, string? language = null);
}
