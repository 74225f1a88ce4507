/*
 * FAQ prompt modes with explicit values 0 to 6. They cover new generation, rewrites of whole or
 * partial entries, regeneration, and translation.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum FaqGenerationPromptType
{
    GenerateNew = 0,
    RewriteExisting = 1,
    RewriteExistingQuestion = 2,
    RewriteExistingAnswer = 3,
    RegenerateAll = 4,
    Translate = 5,
    GenerateAdditional = 6, // Generates additional answer, e.g. bullet points for existing question & answer
    // The FAQ gadget's single-row regeneration modes (FaqGadgetService.RegenerateAsync) and "no
    // FAQ section" (AiToolsAiRequestModelBuilder).
    TranslateExisting = 7,
    GenerateWithExistingRephrased = 8,
    GenerateWithNoneRephrased = 9,
    None = -1
}
