/*
 * Request naming an AI service type and request id, carrying text (empty by default) and an
 * optional image.
 */
namespace Dorvatix.CMS.AiAssistant;

public record AiSuggestTextRequest
{
    public AiServiceType AiServiceType { get; init; }
    public string RequestId { get; init; }

    public string Text { get; set; } = string.Empty;
    public string Image { get; set; }
}
