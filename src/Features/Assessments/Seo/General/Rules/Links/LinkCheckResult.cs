/*
 * Immutable outcome of one link check: the URL, its classified status and the HTTP status code,
 * which is null when the checker received no response.
 */
using System.Net;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links;

internal sealed class LinkCheckResult
{
    public LinkCheckResult(Uri url, LinkStatus status, System.Net.HttpStatusCode? httpStatusCode)
    {
        Url = url;
        Status = status;
        HttpStatusCode = httpStatusCode;
    }

    public Uri Url { get; }
    public LinkStatus Status { get; }
    public System.Net.HttpStatusCode? HttpStatusCode { get; }
}
