/*
 * Checks the target keyword against the page's normalized content words with percent
 * set to 0.10. That value is the only difference from ContentKeywordChecker, which makes the same
 * call without it. A miss gives an Error with keyword details and no property path, and a hit
 * gives a Pass.
 */
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Content;

internal class BeginningContentKeywordChecker : TargetKeywordIssueCheckerBase
{
	public static Guid IdValue = new("6d0b214b-ef46-48cb-9355-af43a063081a");
	public const string IdRaw = "6d0b214b-ef46-48cb-9355-af43a063081a";

	public override Guid Id => IdValue;
	public override string Subject => BeginningContentKeywordConstants.Subject;
	public override string CheckType => BeginningContentKeywordConstants.Contain.CheckType;
	public override ImpactWeight ImpactWeight => ImpactWeight.High;
	public override AssessmentPriority Priority => AssessmentPriority.Medium;

	public override Task<AssessmentResult> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
	{
		// Leaving out percent would turn this into the whole-content check, so the
		// 0.10 argument alone separates the two results.
		if (!context.NormalizedTargetKeywordWords.IsKeywordInContent(context.NormalizedContentWords, percent: 0.10))
		{
			var details = CreateTargetKeywordAssessmentDetails(context);
			var assessmentDetails = CreateAssessmentDetails(context, BeginningContentKeywordConstants.Contain.Localization.NotFound, details);
			return CreateAssessmentResultTask(AssessmentSeverity.Error, BeginningContentKeywordConstants.Contain.Localization.NotFound, totalMaxScore, normalizedPercentage, null, assessmentDetails);
		}

		return CreateAssessmentResultTask(AssessmentSeverity.Pass, BeginningContentKeywordConstants.Contain.Localization.Contained, totalMaxScore, normalizedPercentage);
	}

	/// <summary>
	/// Details hold only the localization key and the keyword data; no content property path is
	/// attached.
	/// </summary>
	protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(IPageAssessmentContext context, string localizationKey, Dictionary<string, object> messageData = null)
	{
		return CreateAssessmentDetails(localizationKey, messageData: messageData);
	}
}
