/*
 * Outcome of fetching robots.txt: its URL, HTTP status (503 or 500 when the request threw) and
 * body, which is null on failure.
 */
using System.Net;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments
{
    public class RobotsTxtData
    {
        public HttpStatusCode? StatusCode { get; set; }
        public string Content { get; set; }
        public string Url { get; set; } = string.Empty;
    }
}
