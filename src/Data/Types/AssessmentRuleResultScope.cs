/*
 * Whether a rule result applies to one page or the whole site.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum AssessmentRuleResultScope
{
    Page,
    Site
}
