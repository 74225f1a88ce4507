/*
 * The five assessment areas, matching the category blocks in AssessmentCategory.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum AssessmentType
{
    Seo,
    Performance,
    Accessibility,
    Security,
    Search
}
