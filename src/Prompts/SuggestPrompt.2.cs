/*
 * Composes a general writing instruction from format, length, language and tone, appending length
 * and tone only when set.
 */
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class SuggestPrompt : IAiPrompt
{
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;

    public string InstructionType => "AiSuggestion";

    public string Instruction => "Suggest";

    public string InstructionDisplayName => "Suggest";

    public InstructionAvailability InstructionAvailability => InstructionAvailability.Show;

    public bool ShowTextArea => true;

    public bool ShowTone => true;

    public bool ShowFormat => true;

    public bool ShowLength => true;

    public virtual string BuildPromptText(PromptModel model)
    {
        // Example: Format "a summary", Length "short", Language "English", Tone "casual" gives
        // "Write a summary short in English with casual tone based on the following text: …"; an
        // empty Length or Tone drops its phrase.
        StringBuilder builder = new ($"Write {model.Format} ");

        if (!string.IsNullOrEmpty(model.Length))
        {
            builder.Append($"{model.Length} ");
        }

        builder.Append($"in {model.Language} ");

        if (!string.IsNullOrEmpty(model.Tone))
        {
            builder.Append($"with {model.Tone} tone ");
        }

        builder.Append($"based on the following text: {model.Text}");

        return builder.ToString();
    }
}
