/*
 * Declares a vision-type prompt whose metadata flags are fixed constants and whose BuildPromptText
 * produces an alt-text instruction.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public class AltTextPrompt : IAiPrompt
{
    public AiServiceType AiServiceType => AiServiceType.Vision;

    public string InstructionType => "AiSuggestionFromImages";

    public string Instruction => "Alt Text";

    public string InstructionDisplayName => "Alt Text";

    public InstructionAvailability InstructionAvailability => InstructionAvailability.ShowOnFocus;

    public bool ShowTextArea => false;

    public bool ShowTone => false;

    public bool ShowFormat => false;

    public bool ShowLength => false;

    public virtual string BuildPromptText(PromptModel model)
    {
        return
            $"Create SEO-optimized alt text in {model.Language} for the provided image. " +
            $"Ensure the description is concise, accurate, and enhances accessibility for search engines.";
    }
}
