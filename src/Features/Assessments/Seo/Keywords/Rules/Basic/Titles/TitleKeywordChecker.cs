/*
 * Checks that the page title contains the target keyword, using the keyword's normalized word list
 * from the context. A miss gives an Error whose details carry the keyword data and point at the
 * meta title property. A hit gives a bare Pass.
 */
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Titles;

internal class TitleKeywordChecker : TargetKeywordIssueCheckerBase
{
	public static Guid IdValue = new("548377ca-9a82-4905-a179-59035a46371b");
	public const string IdRaw = "548377ca-9a82-4905-a179-59035a46371b";

	public override Guid Id => IdValue;
	public override string Subject => TitleKeywordConstants.Subject;
	public override string CheckType => TitleKeywordConstants.Contain.CheckType;
	public override ImpactWeight ImpactWeight => ImpactWeight.High;
	public override AssessmentPriority Priority => AssessmentPriority.Medium; 

	public override Task<AssessmentResult> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
	{
		// The raw Title string goes straight to the IsKeywordInContent extension; unlike the
		// main-heading check, no normalizing happens in this checker.
		if (!context.NormalizedTargetKeywordWords.IsKeywordInContent(context.Title))
		{
			var details = CreateTargetKeywordAssessmentDetails(context);
			var assessmentDetails = CreateAssessmentDetails(context, TitleKeywordConstants.Contain.Localization.NotFound, details);
			return CreateAssessmentResultTask(AssessmentSeverity.Error, TitleKeywordConstants.Contain.Localization.NotFound, totalMaxScore, normalizedPercentage, null, assessmentDetails);
		}

		return CreateAssessmentResultTask(AssessmentSeverity.Pass, TitleKeywordConstants.Contain.Localization.Contained, totalMaxScore, normalizedPercentage);
	}

	/// <summary>
	/// Resolves the meta title property path so the not-found detail refers to that property. The
	/// other checkers here pass no path.
	/// </summary>
	protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(IPageAssessmentContext context, string localizationKey, Dictionary<string, object> messageData = null)
	{
		var contentPath = GetTargetPropertyPath(context.Content, ContentIssueType.MetaTitle);
		return CreateAssessmentDetails(localizationKey, contentPath, messageData: messageData);
	}
}
