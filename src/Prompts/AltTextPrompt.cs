/*
 * Supplies the fixed instruction for writing image alt text through the vision service. Only the
 * request's culture is used. Tone, format, length and the text area are all hidden, and the image
 * itself is not part of this text.
 */
using System.Text;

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

    /// <summary>
    /// The culture's EnglishName names the output language, so sv-SE gives "Swedish (Sweden)"; the
    /// rest of the request is ignored.
    /// </summary>
    public virtual string BuildPromptText(AiRequestModel model)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine($"Generate SEO-optimized alt text in {model.CultureInfo.EnglishName} for the provided image.");
        sb.AppendLine("Requirements:");
        sb.AppendLine("- Output plain text only (no prefixes, labels, markdown, or conversational phrases).");
        sb.AppendLine("- Do not include meta-commentary, disclaimers, or apologies.");
        sb.AppendLine("- Never invent or guess names, identities, locations, or details.");
        sb.AppendLine("- If a person is present, describe them neutrally without identifying them.");
        sb.AppendLine("- Focus on the main subject first, then relevant context.");
        sb.AppendLine("- Keep it concise, factual, and descriptive (typically 80–160 characters, 1–2 short sentences).");
        sb.AppendLine("- Use relevant keywords naturally for SEO, without keyword stuffing.");
        sb.AppendLine("- If uncertain, describe only clearly visible elements.");

        return sb.ToString();
    }
}
