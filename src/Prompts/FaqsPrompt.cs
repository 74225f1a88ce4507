/*
 * Supplies the instruction text for AI-generated FAQs, along with the UI flags for that
 * instruction. Every UI option is turned off and the instruction is hidden, so the only input that
 * changes the prompt is the FaqGenerationPromptType entry in the request's AdditionalParameters.
 * BuildPromptText maps that entry to one of several English instructions. Each names the target
 * language and fixes the reply's format as a JSON array, a single JSON object or bare text. The
 * instruction refers to content that follows it, and this method returns only the instruction.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Prompts
{
    public class FaqsPrompt : IAiPrompt
    {
        /// <summary>
        /// The AI service this suggestion uses (text or image generation).
        /// Determines which UI and prompt-building logic apply.
        /// </summary>
        public AiServiceType AiServiceType => AiServiceType.TextGeneration;


        /// <summary>
        /// This constant has the same name as the enum in Data.Types. Inside this class the plain
        /// name therefore means the string, which is why the enum is always written fully
        /// qualified.
        /// </summary>
        public const string FaqGenerationPromptType = "FaqGenerationPromptType";
        public const string SavedFaqs = "SavedFaqs";
        public const string FaqId = "FaqId";


        /// <summary>
        /// Gets the unique type identifier for this instruction.
        /// </summary>
        public string InstructionType => "AiSuggestionFromSources";

        /// <summary>
        /// Gets the instruction text that will be sent to the AI service.
        /// </summary>
        public string Instruction => "FAQ";

        /// <summary>
        /// Gets the display name for the instruction shown in the UI.
        /// </summary>
        public string InstructionDisplayName => "FAQ";

        /// <summary>
        /// Determines where the instruction is displayed in the UI (all, suggestions only, or hidden).
        /// </summary>
        public InstructionAvailability InstructionAvailability => InstructionAvailability.Hidden;

        /// <summary>
        /// Gets whether the free text area is shown in the UI.
        /// </summary>
        public bool ShowTextArea => false;

        /// <summary>
        /// Gets whether the tone selector is shown in the UI.
        /// </summary>
        public bool ShowTone => false;

        /// <summary>
        /// Gets whether the format selector is shown in the UI.
        /// </summary>
        public bool ShowFormat => false;

        /// <summary>
        /// Gets whether the length selector is shown in the UI.
        /// </summary>
        public bool ShowLength => false;

        /// <summary>
        /// Builds the final prompt text that will be sent to the AI service.
        /// </summary>
        /// <param name="model">The AI request model containing user input and options.</param>
        /// <returns>The final prompt string.</returns>
        public virtual string BuildPromptText(AiRequestModel model)
        {
            // Falls back to default(FaqGenerationPromptType), the enum's zero value, when the key
            // is missing or holds anything other than a boxed value of that enum, such as the
            // member's name as a string.
            var promptType = 
                model.AdditionalParameters.TryGetValue(FaqGenerationPromptType, out var promptTypeObj) 
                    && promptTypeObj is Data.Types.FaqGenerationPromptType promptTypeValue 
                        ? promptTypeValue 
                        : default(Data.Types.FaqGenerationPromptType);
            
            // Each case names the target language through CultureInfo.EnglishName, so a model with
            // fr-FR produces "in French (France)". In these interpolated strings the doubled
            // braces are literal JSON braces, not placeholders.
            switch (promptType)
            {
                // GenerateDistinct adds rules against overlapping with FAQs already present and
                // against inferred facts, and it asks for a JSON array of question/answer objects.
                case Data.Types.FaqGenerationPromptType.GenerateDistinct:
                    return $"Generate an FAQ (Frequently Asked Questions) list in {model.CultureInfo.EnglishName} from the following content. Create FAQs only when the content contains clear, explicit information that can be turned directly into a question and answer without adding new details. Keep all questions and answers clear, concise, and accurate. Do not introduce any new information.\r\n\r\nIf existing FAQs are provided in the prompt, generate only FAQs whose meaning does not overlap with them. Treat two FAQs as overlapping if they address the same explicit fact, topic, or concept, even if phrased differently.\r\n\r\nDo not perform inference. Ignore any idea that is implied but not explicitly stated in the content. If a potential FAQ cannot be answered directly from the text using its exact information, do not generate it.\r\n\r\nDo not generate multiple FAQs about the same explicit statement. Each FAQ must be based on a distinct fact.\r\n\r\nReturn valid JSON only:\r\n[\r\n{{\"question\": \"...\", \"answer\": \"...\"}},\r\n  {{\"question\": \"...\", \"answer\": \"...\"}},\r\n  {{\"question\": \"...\", \"answer\": \"...\"}}\r\n]\r\n\r\nThe JSON must be complete, not truncated, and contain no extra text, no labels, no code blocks, and no explanations.";

                // RewriteExisting works on one FAQ and asks for a single JSON object, not an
                // array.
                case Data.Types.FaqGenerationPromptType.RewriteExisting:
                    return $"Refine the existing FAQ (Frequently Asked Questions) in {model.CultureInfo.EnglishName} from the following content. Refine the question but keep the intent of original question. After that, generate a new answer based entirely on the content. The output must be valid JSON:\r\n{{\"question\": \"...\", \"answer\": \"...\" }}\r\n The JSON must be complete, not truncated, and contain no extra text, no labels, no code blocks, and no explanations.";
                
                // The two single-field rewrites ask for bare text with no JSON, so the reply is
                // the new question or answer itself.
                case Data.Types.FaqGenerationPromptType.RewriteExistingQuestion:
                    return $"Rewrite the question of existing FAQ (Frequently Asked Questions) in {model.CultureInfo.EnglishName} from the following content and original answer. Keep the questions clear, concise, and accurate. Do not change the intent of the question. The output must be a question contain no extra text, no labels, no code blocks, and no explanations.";

                case Data.Types.FaqGenerationPromptType.RewriteExistingAnswer:
                    return $"Rewrite the answer of existing FAQ (Frequently Asked Questions) in {model.CultureInfo.EnglishName} from the following content and original question. The output must be an answer contain no extra text, no labels, no code blocks, and no explanations.";

                // RewriteMultipleExisting is the only mode whose reply carries an id for each FAQ,
                // and the prompt requires each id to come back unchanged so every returned item
                // can be matched to the FAQ it refines. This text uses \n line breaks where the
                // other texts use \r\n.
                case Data.Types.FaqGenerationPromptType.RewriteMultipleExisting:
                    return $"Refine the existing FAQs (Frequently Asked Questions) in {model.CultureInfo.EnglishName} from the following content. \nFor every FAQ, refine the question but keep the intent of the original question. After that, generate a new answer based entirely on the content.\nEach FAQ has an existing `id` (GUID). You MUST keep the original `id` unchanged when regenerating the FAQ.\nThe output must be valid JSON:\n[\n  {{ \"id\": \"00000000-0000-0000-0000-000000000000\", \"question\": \"...\", \"answer\": \"...\" }}\n]\nThe JSON must be complete, not truncated, and contain no extra text, no labels, no code blocks, and no explanations.";

                // GenerateNew shares its text with any value that no case names, including an
                // unlisted numeric enum value. In this mode the model decides how many FAQs to
                // return.
                case Data.Types.FaqGenerationPromptType.GenerateNew:
                default:
                    return $"Generate an FAQ (Frequently Asked Questions) list in {model.CultureInfo.EnglishName} from the following content. Extract only the key points. Keep the questions and answers clear, concise, and accurate. Do not introduce any new information. You may decide the number of FAQs based on the content. Generate only as many FAQs as are meaningfully supported by the text. The output must be valid JSON:\r\n\r\n[\r\n{{\"question\": \"...\", \"answer\": \"...\" }},\r\n  {{ \"question\": \"...\", \"answer\": \"...\" }},\r\n  {{ \"question\": \"...\", \"answer\": \"...\" }}\r\n]\r\n\r\n The JSON must be complete, not truncated, and contain no extra text, no labels, no code blocks, and no explanations.";
            }
        }
    }
}
