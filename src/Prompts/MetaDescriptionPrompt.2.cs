/*
 * Builds a meta-description instruction incrementally with a StringBuilder so that the tone phrase
 * can be left out when absent.
 */
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class MetaDescriptionPrompt : IAiPrompt
{
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;

    public string InstructionType => "AiSuggestionFromSources";

    public string Instruction => "Meta Description";

    public string InstructionDisplayName => "Summarize";

    public InstructionAvailability InstructionAvailability => InstructionAvailability.ShowOnFocus;

    public bool ShowTextArea => false;

    public bool ShowTone => true;

    public bool ShowFormat => false;

    public bool ShowLength => false;

    public virtual string BuildPromptText(PromptModel model)
    {
        StringBuilder builder = new ("Write ");

        // Tone is optional: with Tone "formal" and Language "English" the result starts "Write
        // formal, SEO-friendly meta description under 150 characters in English based on…"; with
        // no tone it starts "Write SEO-friendly…".
        if (!string.IsNullOrEmpty(model.Tone))
        {
            builder.Append($"{model.Tone}, ");
        }

        builder.Append($"SEO-friendly meta description under 150 characters in {model.Language} ");
        builder.Append($"based on the following text: {model.Text}");

        return builder.ToString();
    }
}
