/*
 * Defines a translation prompt whose target is the model's Language; the instruction asks for only
 * the translated text, followed by the source Text.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public class TranslatePrompt : IAiPrompt
{
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;

    public string InstructionType => "AiTranslation";

    public string Instruction => "Translate";

    public string InstructionDisplayName => "Translate";

    public InstructionAvailability InstructionAvailability => InstructionAvailability.Show;

    public bool ShowTextArea => false;

    public bool ShowTone => false;

    public bool ShowFormat => false;

    public bool ShowLength => false;

    public virtual string BuildPromptText(PromptModel model)
    {
        // No tone, format or length is read, even if set on the model.
        return $"Translate the following text into {model.Language}, only return the translated text: {model.Text}";
    }
}
