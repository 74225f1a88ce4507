/*
 * Kinds of AI instruction; SuggestKeywords is pinned to 6, so the value 5 is skipped.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

internal enum AiInstructionType
{
    SuggestAltText,
    Translate,
    SuggestMetaTitle,
    SuggestMetaDescription,
    SuggestFaqs,
    SuggestKeywords = 6,
}
