/*
 * Checks that the first main heading contains the target keyword by counting occurrences in a
 * normalized copy of it. A count of zero gives an Error with keyword details, and so does a page
 * with no main heading. Any positive count gives a Pass.
 */
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.H1;

internal class H1KeywordChecker : TargetKeywordIssueCheckerBase
{
	public static Guid IdValue = new("90d4c5f9-9d74-46a4-9181-037c262e7f30");
	public const string IdRaw = "90d4c5f9-9d74-46a4-9181-037c262e7f30";

	public override Guid Id => IdValue;
	public override string Subject => H1KeywordConstants.Subject;
	public override string CheckType => H1KeywordConstants.Contain.CheckType;
	public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
	public override AssessmentPriority Priority => AssessmentPriority.Medium;

	public override Task<AssessmentResult> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
	{
		var h1KeywordCount = 0;

		// Only H1[0] is examined and later main headings are ignored. An empty list leaves the
		// count at zero.
		if (context.H1.Count > 0)
		{
			var h1 = StringHelpers.Normalize(context.H1[0]);
			h1KeywordCount = CountKeywordOccurrences(h1, context.NormalizedTargetKeyword);
		}

		if (h1KeywordCount <= 0)
		{
			var details = CreateTargetKeywordAssessmentDetails(context);
			// Calls the base detail builder directly, so no content path is attached.
			var assessmentDetails = CreateAssessmentDetails(H1KeywordConstants.Contain.Localization.NotFound, messageData: details);
			return CreateAssessmentResultTask(AssessmentSeverity.Error, H1KeywordConstants.Contain.Localization.NotFound, totalMaxScore, normalizedPercentage, null, assessmentDetails);
		}

		return CreateAssessmentResultTask(AssessmentSeverity.Pass, H1KeywordConstants.Contain.Localization.Contained, totalMaxScore, normalizedPercentage);
	}
}
