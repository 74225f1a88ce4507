/*
 * Each key equals its own member name through nameof. For example, FaqGenerationPromptType holds
 * the string "FaqGenerationPromptType", so renaming a member also changes its key value.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public static class FaqAdditionalParameters
{
    public const string FaqGenerationPromptType = nameof(FaqGenerationPromptType);
    public const string CurrentFaqs = nameof(CurrentFaqs);
    public const string SourceFaqs = nameof(SourceFaqs);
    public const string CurrentFaq = nameof(CurrentFaq);
    public const string TargetCulture = nameof(TargetCulture);
}
