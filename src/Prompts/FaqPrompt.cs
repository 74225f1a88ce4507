/*
 * Builds the instruction text for FAQ work in one of several modes, chosen by the
 * FaqGenerationPromptType entry in the request's additional parameters. The mode decides the
 * output shape asked for: one question-answer object, a plain-text question or answer, or a JSON
 * array with or without GUID ids. Shared requirement lists and the JSON footer come from local
 * functions that append to the same StringBuilder, so they land wherever a case calls them. Only
 * Translate mode needs a TargetCulture entry and writes in that language; every other mode uses
 * the request culture.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Exceptions;
using System.Globalization;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class FaqPrompt : IAiPrompt
{
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;

    public string InstructionType => "AiSuggestionFromSources";

    public string Instruction => "FAQ";

    public string InstructionDisplayName => "FAQ";

    public InstructionAvailability InstructionAvailability => InstructionAvailability.Hidden;

    public virtual string BuildPromptText(AiRequestModel model)
    {
        // The entry must be the enum value itself; a missing entry, or one of another type such as
        // a string or int, falls back to GenerateNew.
        FaqGenerationPromptType promptType = model.AdditionalParameters.TryGetValue("FaqGenerationPromptType", out var obj) && obj is FaqGenerationPromptType ? (FaqGenerationPromptType)obj : FaqGenerationPromptType.GenerateNew;
        string targetLanguage = string.Empty;

        // Checked before any text is built, so a Translate request without a usable culture throws
        // instead of producing a prompt with an empty language name.
        if (promptType == FaqGenerationPromptType.Translate)
        {
            // TargetCulture must be a CultureInfo, whose EnglishName, such as "German (Germany)"
            // for de-DE, names the language.
            targetLanguage = model.AdditionalParameters.TryGetValue("TargetCulture", out var culture) ? (culture as CultureInfo)?.EnglishName ?? string.Empty : string.Empty;

            if (string.IsNullOrEmpty(targetLanguage))
            {
                throw new AiAssistantException("Required targetLanguage when prompt type is Translate");
            }
        }

        // EnglishName names the language in English whatever the culture, so the instructions stay
        // English while naming the output language, e.g. "French (France)" for fr-FR.
        string language = model.CultureInfo.EnglishName;
        StringBuilder sb = new StringBuilder();

        // Grounding and de-duplication rules for the modes that produce FAQ items.
        void AppendCommonRequirements()
        {
            sb.AppendLine("- Do not infer, assume, or expand beyond the provided content.");
            sb.AppendLine("- Do not introduce new information.");
            sb.AppendLine("- Each answer must be directly supported by the source text.");
            sb.AppendLine("- Avoid generic or vague questions (e.g., \"What is this about?\").");
            sb.AppendLine("- Prefer specific, information-rich questions.");
            sb.AppendLine("- Do not generate duplicate or paraphrased questions covering the same information.");
            sb.AppendLine("- Keep each answer concise.");
        }


        // Lighter rules for rewriting a single question or answer, where duplicates cannot arise.
        void AppendCommonRequirementsForQuestionOrAnswer()
        {
            sb.AppendLine("- Use only the information explicitly present in the provided content.");
            sb.AppendLine("- Do not add, infer, or introduce any new information beyond the source content.");
            sb.AppendLine("- Preserve the original meaning while improving clarity and language quality.");
        }

        // Closes the JSON-producing modes; the plain-text modes leave it out.
        void AppendJsonFooter()
        {
            sb.AppendLine("The JSON must be complete, not truncated, and contain no extra text, labels, code blocks, or explanations.");
        }

        switch (promptType)
        {
            // Asks for one object, not an array, for the FAQ being edited.
            case FaqGenerationPromptType.RewriteExisting:
            {
                sb.AppendLine($"Rephrase the existing FAQ (both question and answer) in {language}, ensuring they remain consistent with each other and strictly grounded in the provided content.");
                AppendCommonRequirements();
                sb.AppendLine("- The output must be valid JSON:");
                sb.AppendLine("{ \"question\": \"...\", \"answer\": \"...\" }");
                AppendJsonFooter();
                break;
            }
            // Plain text, so the result can be used as the question without parsing.
            case FaqGenerationPromptType.RewriteExistingQuestion:
            {
                sb.AppendLine($"Rephrase the question of the existing FAQ in {language}, ensuring it is consistent with the original answer and strictly grounded in the provided content.");
                AppendCommonRequirementsForQuestionOrAnswer();
                sb.AppendLine("- Keep the question concise and accurate.");
                sb.AppendLine("- Return plain text only (the question).");
                sb.AppendLine("- Do not include labels, code blocks, or explanations.");
                break;
            }
            case FaqGenerationPromptType.RewriteExistingAnswer:
            {
                sb.AppendLine($"Rephrase the answer of the existing FAQ in {language}, ensuring it aligns with the original question and is strictly grounded in the provided content.");
                AppendCommonRequirementsForQuestionOrAnswer();
                sb.AppendLine("- Keep the answer concise and accurate.");
                sb.AppendLine("- Return plain text only (the answer).");
                sb.AppendLine("- Do not include labels, code blocks, or explanations.");
                break;
            }
            // Asks in one array for the existing FAQs, rewritten and keeping their ids, and for
            // new gap-filling ones; the ids let results be matched back to existing items.
            case FaqGenerationPromptType.RegenerateAll:
            {
                sb.AppendLine($"Generate new FAQs in {language} to fill gaps in coverage.");
                sb.AppendLine($"- Include only FAQs that are directly supported by the content and do not overlap in meaning with existing FAQs.");
                sb.AppendLine("- Do not generate new FAQs that have the same meaning as any existing FAQ.");
                sb.AppendLine($"- For each existing FAQ, rewrite the question and answer in {language} while preserving the original FAQ ID.");
                sb.AppendLine("- Each item must follow this exact structure:");
                sb.AppendLine("  { \"id\": \"<guid>\", \"question\": \"<string>\", \"answer\": \"<string>\" }");
                sb.AppendLine("- Ensure all JSON is properly formatted (double quotes, escaped characters, no trailing commas, and ensure all id values are valid GUIDs in standard format).");
                sb.AppendLine("- Example:");
                sb.AppendLine("[");
                sb.AppendLine("  { \"id\": \"a26561fb-837c-4c75-a600-88da6f58e0ff\", \"question\": \"...\", \"answer\": \"...\" }");
                sb.AppendLine("]");
                AppendJsonFooter();
                break;
            }
            // Items carry no id, and an empty array is a valid answer when nothing is missing.
            case FaqGenerationPromptType.GenerateAdditional:
            {
                sb.AppendLine($"Generate additional FAQs in {language} that cover information in the content that the existing FAQs do not cover yet.");
                sb.AppendLine("- The FAQs in the [Existing FAQs] section are for reference only: do not repeat, rewrite or return them.");
                sb.AppendLine("- Do not generate an FAQ that has the same meaning as an existing FAQ.");
                sb.AppendLine("- If the existing FAQs already cover the content, return an empty array: []");
                AppendCommonRequirements();
                sb.AppendLine("- The output must be valid JSON:");
                sb.AppendLine("[");
                sb.AppendLine("  { \"question\": \"...\", \"answer\": \"...\" }");
                sb.AppendLine("]");
                AppendJsonFooter();

                break;
            }
            // Uses targetLanguage, not the request culture; equivalent existing FAQs keep their
            // ids, and the others get new GUIDs.
            case FaqGenerationPromptType.Translate:
            {
                sb.AppendLine($"Translate FAQs to {targetLanguage}.");
                sb.AppendLine("- Translate both question and answer.");
                sb.AppendLine("- Preserve tone and meaning.");
                sb.AppendLine("- Preserve the original order: translated FAQs must appear in the same sequence as the source FAQs");
                sb.AppendLine("- If a translated FAQ is semantically equivalent to an existing FAQ in the [Existing FAQ] section, it must reuse the existing FAQ's ID.");
                sb.AppendLine("Otherwise, generate a new unique GUID for the FAQ, ensuring no duplication across all FAQs.");
                sb.AppendLine("- Each item must follow this exact structure:");
                sb.AppendLine("  { \"id\": \"<guid>\", \"question\": \"<string>\", \"answer\": \"<string>\" }");
                sb.AppendLine("- Ensure all JSON is properly formatted (double quotes, escaped characters, no trailing commas, and ensure all id values are valid GUIDs in standard format).");
                sb.AppendLine("- Example:");
                sb.AppendLine("[");
                sb.AppendLine("  { \"id\": \"a26561fb-837c-4c75-a600-88da6f58e0ff\", \"question\": \"...\", \"answer\": \"...\" }");
                sb.AppendLine("]");
                AppendJsonFooter();
                break;
            }
            // Covers GenerateNew and any value not handled above.
            default:
            {
                sb.AppendLine($"Generate an FAQ (Frequently Asked Questions) list in {model.CultureInfo.EnglishName} from the following content.");
                sb.AppendLine("- Extract only key points explicitly stated in the content.");
                sb.AppendLine("- Generate only as many FAQs as are directly supported.");
                AppendCommonRequirements();
                sb.AppendLine("- The output must be valid JSON:");
                sb.AppendLine("[");
                sb.AppendLine("  { \"question\": \"...\", \"answer\": \"...\" },");
                sb.AppendLine("  { \"question\": \"...\", \"answer\": \"...\" }");
                sb.AppendLine("]");
                AppendJsonFooter();
                break;
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// None of the free-text, tone, format or length inputs apply to FAQs, so all are off.
    /// </summary>
    public bool ShowTextArea => false;
    
    public bool ShowTone => false;
    
    public bool ShowFormat => false;
    
    public bool ShowLength => false;
}
