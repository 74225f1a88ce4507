/*
 * Produces fixed instruction text for a meta title of 50 to 60 characters in the request's
 * language and tone. Like the meta description prompt, it shows only the tone option.
 */
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class MetaTitlePrompt : IAiPrompt {
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;
    public string InstructionType => "AiSuggestionFromSources";
    public string Instruction => "Meta Title";
    public string InstructionDisplayName => "Summarize";
    public InstructionAvailability InstructionAvailability => InstructionAvailability.ShowOnFocus;
    public bool ShowTextArea => false;
    public bool ShowTone => true;
    public bool ShowFormat => false;
    public bool ShowLength => false;

    public virtual string BuildPromptText(AiRequestModel model) {
        var sb = new StringBuilder();
               // The length range appears both here and in the requirements list, so changing the
               // limit means editing both lines.
               sb.AppendLine($"Generate a {model.Tone} SEO-friendly meta title (50–60 characters) in {model.CultureInfo.EnglishName} based on the following text.");
               sb.AppendLine("Requirements:");
               sb.AppendLine("- Output plain text only (no labels, prefixes, quotes, or explanations).");
               sb.AppendLine("- Keep length between 50 and 60 characters.");
               sb.AppendLine("- Capture the overall theme of the text, not just the beginning.");
               sb.AppendLine("- If the text contains multiple topics or sections, summarize them collectively.");
               sb.AppendLine("- Prioritize the most important keywords near the beginning.");
               sb.AppendLine("- Use natural, readable phrasing optimized for search intent.");
               // Asks for sentence case, for example "Guide to running shoes for beginners" rather
               // than title case.
               sb.AppendLine("- Use sentence case (capitalize only the first word and proper nouns).");
               sb.AppendLine("- Avoid repetition, filler words, and unnecessary details.");
               sb.AppendLine("- Do not include apologies, disclaimers, or conversational text. Only return the title.");

       return sb.ToString();
    }
}
