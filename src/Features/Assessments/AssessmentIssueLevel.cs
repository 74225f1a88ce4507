/*
 * Whether an issue is site-level or page-level, numbered from 1.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public enum AssessmentIssueLevel
{
    Site = 1,
    Page
}
