/*
 * Builds a writing instruction from the request's format, length, language and tone, followed by
 * fixed rules for turning Markdown output into HTML with H2 and H3 headings.
 */
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class SuggestPrompt : IAiPrompt {
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;
    public string InstructionType => "AiSuggestion";
    public string Instruction => "Suggest";
    public string InstructionDisplayName => "Suggest";
    public InstructionAvailability InstructionAvailability => InstructionAvailability.Show;

    public bool ShowTextArea => true;
    public bool ShowTone => true;
    public bool ShowFormat => true;
    public bool ShowLength => true;

    public virtual string BuildPromptText(AiRequestModel model) {
        // Format is always inserted, while length and tone are added only when non-empty. With
        // format "an article", length "short", culture English and tone "friendly", the text
        // starts "Write an article short in English with friendly tone, based on the following
        // text."
        var text = new StringBuilder("Write " + model.Format + " ");

        if(!String.IsNullOrEmpty(model.Length)) {
            text.Append($"{model.Length} ");
        }
        text.Append($"in {model.CultureInfo.EnglishName} ");

        if(!String.IsNullOrEmpty(model.Tone)) {
            text.Append($"with {model.Tone} tone");
        }

        text.Append(", based on the following text. If the output is in Markdown format, convert it to clean HTML without including inline style, as well as head, and body tags. Ensure the main heading starts with an H2 tag and sub-headings use H3 tags. Do not apply standard capitalization rules to the headings, but uppercase the first character of each heading, retain the capitalization of any words that are already capitalized in the original text.");

        return text.ToString();
    }
}
