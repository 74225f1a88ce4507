/*
 * Builds the instruction for writing a page introduction from source text, shown to users as
 * Summarize. The request's tone, offered in the UI, is folded into the opening sentence, and a
 * maximum length adds a character limit. The requirement lines that follow never change.
 */
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class IntroductionPrompt : IAiPrompt
{
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;

    public string InstructionType => "AiSuggestionFromSources";

    public string Instruction => "Introduction";

    /// <summary>
    /// The label users see differs from Instruction, which stays "Introduction".
    /// </summary>
    public string InstructionDisplayName => "Summarize";

    public InstructionAvailability InstructionAvailability => InstructionAvailability.ShowOnFocus;

    public bool ShowTextArea => false;

    public bool ShowTone => true;

    public bool ShowFormat => false;

    public bool ShowLength => false;

    /// <summary>
    /// Tone "friendly", culture en-US and MaxLength 300 give "Write a concise and friendly
    /// introduction in English (United States) under 300 characters based on the following text."
    /// With neither set it is "Write a concise introduction in English (United States) based on the
    /// following text."
    /// </summary>
    public virtual string BuildPromptText(AiRequestModel model)
    {
        StringBuilder sb = new StringBuilder("Write a concise ");
        // Null and empty tone both skip the clause; a whitespace tone is still added.
        if (!string.IsNullOrEmpty(model.Tone))
        {
            sb.Append($"and {model.Tone} ");
        }

        sb.Append($"introduction in {model.CultureInfo.EnglishName} ");
        // Only null skips the limit; 0 would still be written as "under 0 characters".
        if (model.MaxLength != null)
        {
            sb.Append($"under {model.MaxLength} characters ");
        }
        sb.AppendLine("based on the following text. ");
        sb.AppendLine("Requirements:");

        sb.AppendLine("- Output plain text only (no labels, prefixes, quotes, or explanations).");
        sb.AppendLine("- Capture the overall theme of the text, not just the beginning.");
        sb.AppendLine("- Ensure the main topic or primary intent is clearly reflected.");
        sb.AppendLine("- If the text contains multiple topics or sections, summarize them collectively.");
        sb.AppendLine("- Do not focus disproportionately on a single section.");
        sb.AppendLine("- Focus on key value, outcomes, or benefits.");
        sb.AppendLine("- Do not invent or assume facts, features, or claims not present in the text.");
        sb.AppendLine("- Avoid keyword stuffing; ensure natural readability.");
        sb.AppendLine("- Avoid repetition, filler words, and unnecessary details.");
        sb.AppendLine("- Write in a concise, engaging, and search-optimized style.");
        sb.AppendLine("- Under no circumstances should the response include apologies, disclaimers, or conversational text. Only return the description.");
        sb.AppendLine("- Output must be plain text only, without any prefixes, labels, code blocks, markdown, or conversational phrases.");

        return sb.ToString();
    }
}
