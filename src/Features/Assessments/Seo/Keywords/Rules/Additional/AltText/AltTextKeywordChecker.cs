/*
 * Checks whether the target keyword appears in the alt text of the page's images. Images without a
 * source are ignored, and a page with none left gets a null result instead of a score. Otherwise
 * the non-blank alt texts are tested together, giving a Warning with keyword details on a miss and
 * a Pass on a hit.
 */
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Additional.AltText;

internal class AltTextKeywordChecker : TargetKeywordIssueCheckerBase
{
	public static Guid IdValue = new("40fe2641-c8e1-4530-945c-e64e8bbb81f7");
	public const string IdRaw = "40fe2641-c8e1-4530-945c-e64e8bbb81f7";

	public override Guid Id => IdValue;
	public override string Subject => AltTextKeywordConstants.Subject;
	public override string CheckType => AltTextKeywordConstants.Contain.CheckType;
	public override ImpactWeight ImpactWeight => ImpactWeight.High;
	public override AssessmentPriority Priority => AssessmentPriority.Low; 

	public override Task<AssessmentResult> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
	{
		// An image counts only if its Src is not null, empty or whitespace. With no such image,
		// NullAssessmentResult is returned, so neither a Pass nor a Warning is produced.
		var images = context.Images.Where(x => !string.IsNullOrWhiteSpace(x.Src)).ToList();
		if (images.Count == 0)
		{
			return NullAssessmentResult();
		}

		// Blank alt texts are dropped. Images that have sources but no alt text therefore leave an
		// empty list, and that empty list is what the extension then tests.
		var altTextsInImages = images.Where(x => !string.IsNullOrWhiteSpace(x.Alt)).Select(x => x.Alt).ToList();

		if (!context.NormalizedTargetKeywordWords.IsKeywordInContentList(altTextsInImages))
		{
			var details = CreateTargetKeywordAssessmentDetails(context);
			var assessmentDetails = CreateAssessmentDetails(context, AltTextKeywordConstants.Contain.Localization.NotFound, details);
			return CreateAssessmentResultTask(AssessmentSeverity.Warning, AltTextKeywordConstants.Contain.Localization.NotFound, totalMaxScore, normalizedPercentage, null, assessmentDetails);
		}

		return CreateAssessmentResultTask(AssessmentSeverity.Pass, AltTextKeywordConstants.Contain.Localization.Contained, totalMaxScore, normalizedPercentage);
	}

	protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(IPageAssessmentContext context, string localizationKey, Dictionary<string, object> messageData = null)
	{
		return CreateAssessmentDetails(localizationKey, messageData: messageData);
	}
}
