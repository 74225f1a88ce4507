/*
 * Produces fixed instruction text for a meta description of 100 to 160 characters in the request's
 * language, with the tone inserted into the first sentence. Tone is the only user option it uses,
 * which matches ShowTone being the only display flag turned on.
 */
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class MetaDescriptionPrompt : IAiPrompt {
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;
    public string InstructionType => "AiSuggestionFromSources";
    public string Instruction => "Meta Description";
    public string InstructionDisplayName => "Summarize";
    public InstructionAvailability InstructionAvailability => InstructionAvailability.ShowOnFocus;
    public bool ShowTextArea => false;
    public bool ShowTone => true;
    public bool ShowFormat => false;
    public bool ShowLength => false;

    public virtual string BuildPromptText(AiRequestModel model) {
        var sb = new StringBuilder();
        
        // Tone is inserted as given with no article, so "concise" reads "Generate concise
        // SEO-friendly meta description"; an empty tone simply leaves the adjective out.
        sb.AppendLine($"Generate {model.Tone} SEO-friendly meta description between 100-160 characters in {model.CultureInfo.EnglishName} based on the following text.");
        sb.AppendLine("Requirements:");
        sb.AppendLine("- Output plain text only (no labels, prefixes, quotes, or explanations).");
        sb.AppendLine("- Keep length between 100 and 160 characters.");
        sb.AppendLine("- Capture the overall theme of the text, not just the beginning.");
        sb.AppendLine("- Ensure the main topic or primary intent is clearly reflected.");
        sb.AppendLine("- If the text contains multiple topics or sections, summarize them collectively.");
        sb.AppendLine("- Do not focus disproportionately on a single section.");
        sb.AppendLine("- Focus on key value, outcomes, or benefits.");
        sb.AppendLine("- Do not invent or assume facts, features, or claims not present in the text.");
        sb.AppendLine("- Avoid keyword stuffing; ensure natural readability.");
        sb.AppendLine("- Avoid repetition, filler words, and unnecessary details.");
        sb.AppendLine("- Write in a concise, engaging, and search-optimized style.");
        // The last two rules restate the plain text requirement, so the reply needs no stripping
        // of labels or conversational text.
        sb.AppendLine("- Under no circumstances should the response include apologies, disclaimers, or conversational text. Only return the description.");
        sb.AppendLine("- Output must be plain text only, without any prefixes, labels, code blocks, markdown, or conversational phrases.");

        return sb.ToString();
    }
}
