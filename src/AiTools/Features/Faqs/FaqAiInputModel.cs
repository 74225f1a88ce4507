/*
 * Holds one FAQ question and answer, both empty by default.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

internal class FaqAiInputModel
{
    public string Question { get; set; } = string.Empty;
    public string Answer { get; set; } = string.Empty;
}
