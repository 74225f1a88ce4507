/*
 * Checks that the target keyword appears in the page's normalized content words. It uses the same
 * extension as the opening-text check but passes no percentageOfContent. A miss gives an Error
 * whose details carry keyword data and no property path, and a hit gives a Pass with no details.
 */
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Content;

internal class ContentKeywordChecker : TargetKeywordIssueCheckerBase
{
	public static Guid IdValue = new("c07f927a-56f7-457f-a6e3-e0cbcdee3fb6");
	public const string IdRaw = "c07f927a-56f7-457f-a6e3-e0cbcdee3fb6";

	public override Guid Id => IdValue;
	public override string Subject => ContentKeywordConstants.Subject;
	public override string CheckType => ContentKeywordConstants.Contain.CheckType;
	public override ImpactWeight ImpactWeight => ImpactWeight.High;
	public override AssessmentPriority Priority => AssessmentPriority.Medium;

	public override Task<AssessmentResult> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
	{
		// Both inputs are already normalized word lists taken from the context, so no text cleanup
		// happens in this checker.
		if (!context.NormalizedTargetKeywordWords.IsKeywordInContent(context.NormalizedContentWords))
		{
			var details = CreateTargetKeywordAssessmentDetails(context);
			var assessmentDetails = CreateAssessmentDetails(context, ContentKeywordConstants.Contain.Localization.NotFound, details);
			return CreateAssessmentResultTask(AssessmentSeverity.Error, ContentKeywordConstants.Contain.Localization.NotFound, totalMaxScore, normalizedPercentage, null, assessmentDetails);
		}

		return CreateAssessmentResultTask(AssessmentSeverity.Pass, ContentKeywordConstants.Contain.Localization.Contained, totalMaxScore, normalizedPercentage);
	}

	/// <summary>
	/// Details carry the localization key and keyword data, with no content path.
	/// </summary>
	protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(IPageAssessmentContext context, string localizationKey, Dictionary<string, object> messageData = null)
	{
		return CreateAssessmentDetails(localizationKey, messageData: messageData);
	}
}
