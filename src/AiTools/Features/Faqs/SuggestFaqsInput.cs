/*
 * Input for suggesting the whole list or a single FAQ; the single FAQ's Id comes only from the
 * route.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class SuggestFaqsInput : InputBase
{
}

public class SuggestFaqInput : InputBase
{
    [JsonIgnore]
    public Guid Id { get; set; }
    public FaqGenerationPromptType FaqGenerationPromptType { get; set; }
    public string? Question { get; set; }
    public string? Answer { get; set; }
}
