/*
 * Pairs a language identifier with its display name, both defaulting to empty.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Languages
{
    public class LanguageModel
    {
        public string LanguageId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }
}
