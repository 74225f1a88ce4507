/*
 * Contract for turning an editor-typed URL into matching content references, optionally limited to
 * one site and one language.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssuePages;

public interface IIssuePageFilterService
{
    IEnumerable<ContentReference> FilterByUrl(
        string searchTextOrUrl,
        Guid? siteDefinitionId = null,
        string? language = null
    );
}
