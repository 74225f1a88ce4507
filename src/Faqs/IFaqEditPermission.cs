using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

/// <summary>
/// Checks whether FAQ content can be edited, or created under a given parent.
/// </summary>
internal interface IFaqEditPermission
{
    bool CanEdit(IContent content);
    bool CanCreateIn(IContent parent);
}
