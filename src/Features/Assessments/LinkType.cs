namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

/// <summary>
/// Whether a link is internal or external to the site.
/// </summary>
public enum LinkType
{
    Internal,
    External
}
