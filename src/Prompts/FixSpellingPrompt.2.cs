/*
 * Defines a text-generation prompt for spelling correction, with fixed metadata and an instruction
 * built from the model's Text alone.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public class FixSpellingPrompt : IAiPrompt
{
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;

    public string InstructionType => "AiFixSpellingAndGrammar";

    public string Instruction => "Fix Spelling";

    public string InstructionDisplayName => "Fix Spelling";

    public InstructionAvailability InstructionAvailability => InstructionAvailability.Show;

    public bool ShowTextArea => true;

    public bool ShowTone => false;

    public bool ShowFormat => false;

    public bool ShowLength => false;

    public virtual string BuildPromptText(PromptModel model)
    {
        return
            $"Provide the corrected version of the text, addressing any spelling errors present in the " +
            $"following passage: {model.Text}";
    }
}
