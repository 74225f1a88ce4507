/*
 * Carries the AI service's reply: the suggested text, request ID, error details, HTTP status and
 * rate-limit figures. Text starts empty, so a reply without that field reads as empty rather than
 * null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.AiIntegration;

public class AiSuggestTextResponse
{
    public string Text { get; set; } = string.Empty;
    public string? RequestId { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorCode { get; set; }
    public RateLimit? RateLimit { get; set; }
    public int HttpStatusCode { get; set; }
}



public class RateLimit
{
    public double RemainingRequests { get; set; }
    public double RemainingTokens { get; set; }
    public double ResetRequests { get; set; }
    public double ResetTokens { get; set; }
    public RateLimit()
    {
    }
}
