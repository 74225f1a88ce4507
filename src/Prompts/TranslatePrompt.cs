/*
 * Returns a fixed translation instruction whose target language is the request culture's English
 * name; no user options are shown.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public class TranslatePrompt : IAiPrompt {
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;
    public string InstructionType => "AiTranslation";
    public string Instruction => "Translate";
    public string InstructionDisplayName => "Translate";
    public InstructionAvailability InstructionAvailability => InstructionAvailability.Show;

    public bool ShowTextArea => false;
    public bool ShowTone => false;
    public bool ShowFormat => false;
    public bool ShowLength => false;

    /// <summary>
    /// Only the culture is read, so for French the text says "into French" and asks that HTML tags
    /// stay as they are.
    /// </summary>
    public virtual string BuildPromptText(AiRequestModel model) => "Translate the following text into " + model.CultureInfo.EnglishName + ", do not include any quote, return only the translated text. Preserve all original HTML tags and their structure.";
}
