/*
 * Outcome of checking a link: ok, redirect, broken, timeout or unknown.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links;

internal enum LinkStatus
{
    Ok,
    Redirect,
    Broken,
    Timeout,
    Unknown
}
