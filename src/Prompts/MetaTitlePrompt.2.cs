/*
 * Defines a text-generation meta-title prompt with fixed metadata; its instruction interpolates
 * Language and Text.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public class MetaTitlePrompt : IAiPrompt
{
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;

    public string InstructionType => "AiSuggestionFromSources";

    public string Instruction => "Meta Title";

    public string InstructionDisplayName => "Summarize";

    public InstructionAvailability InstructionAvailability => InstructionAvailability.ShowOnFocus;

    public bool ShowTextArea => false;

    public bool ShowTone => true;

    public bool ShowFormat => false;

    public bool ShowLength => false;

    public virtual string BuildPromptText(PromptModel model)
    {
        // The model's Tone is not read here, and the 60-character limit is only stated in the
        // instruction, not enforced by this code.
        return
            $"Write a SEO-friendly meta title under 60 characters in {model.Language} " +
            $"based on the following text: {model.Text}";
    }
}
