/*
 * Supplies a fixed instruction for correcting spelling and grammar, with the text area shown so
 * the user can enter the text.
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

    /// <summary>
    /// The same text is returned whatever the request. It ends with a colon so the text to correct
    /// can follow, and it asks for the original back unchanged when nothing is wrong.
    /// </summary>
    public virtual string BuildPromptText(AiRequestModel model)
    {
        return "Provide a corrected version of the text below, ensuring all spelling and grammatical errors are addressed. Output must be plain text only, without any prefixes, labels, code blocks, markdown, or conversational phrases(e.g. \"Text:\", \"Sure!\", \"Here's the text:\")." +
               "Under no circumstances should the response include apologies, disclaimers, or conversational text. If no errors are found, return the original text as is:";
    }
}
