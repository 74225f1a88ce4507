/*
 * Extends the shared snapshot fields with an AssessmentLinks slot.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public class PageDomSnapshot : PageDomSnapshotBase
{
    public AssessmentLinks ContentAssessmentLinks { get; set; }
}
