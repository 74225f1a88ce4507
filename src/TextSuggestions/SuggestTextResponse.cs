/*
 * Result of one suggestion call, whether it comes from the AI connector or from the service's
 * error handlers.
 */
using System.Net;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public class SuggestTextResponse
{
    public string Text { get; set; } = string.Empty;
    public string RequestId { get; set; }
    public string ErrorMessage { get; set; }
    public string ErrorCode { get; set; }
    public RateLimit RateLimit { get; set; }
    public HttpStatusCode HttpStatusCode { get; set; }

    /// <summary>
    /// Only ErrorMessage decides success. A response with an empty message counts as successful
    /// whatever its HttpStatusCode.
    /// </summary>
    public bool IsSuccess => string.IsNullOrEmpty(ErrorMessage);
}
