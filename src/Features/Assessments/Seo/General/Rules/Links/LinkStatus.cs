namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links;

/// <summary>
/// Outcome of checking one link: reachable, redirected, broken, timed out or undetermined.
/// </summary>
internal enum LinkStatus
{
    Ok,
    Redirect,
    Broken,
    Timeout,
    Unknown
}
