/*
 * Holds one string constant naming the AI text area hint.
 */
namespace Dorvatix.CMS.AiAssistant;

public static class AiHints
{
    public const string Textarea = "ai-textarea";
}
