/*
 * Checks whether the target keyword appears in any H2 to H6 heading. Each heading level is tested
 * in turn, and the first level that matches ends the search. A miss is only a Warning, with
 * keyword details and no property path, while a hit gives a Pass.
 */
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Additional.Subheadings;

internal class SubheadingKeywordChecker : TargetKeywordIssueCheckerBase
{
	public static Guid IdValue = new("f149192f-44a1-4f61-a212-8080a0665449");
	public const string IdRaw = "f149192f-44a1-4f61-a212-8080a0665449";

	public override Guid Id => IdValue;
	public override string Subject => SubheadingKeywordConstants.Subject;
	public override string CheckType => SubheadingKeywordConstants.Contain.CheckType;
	public override ImpactWeight ImpactWeight => ImpactWeight.High;
	public override AssessmentPriority Priority => AssessmentPriority.Low;

	public override Task<AssessmentResult> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
	{
		// Levels are passed in the order H2, H3, H4, H5, H6. This order only decides when the
		// search stops, not the outcome.
		if (!IsKeywordInSubheadings(context.NormalizedTargetKeywordWords, context.H2, context.H3, context.H4, context.H5, context.H6))
		{
			var details = CreateTargetKeywordAssessmentDetails(context);
			var assessmentDetails = CreateAssessmentDetails(context, SubheadingKeywordConstants.Contain.Localization.NotFound, details);
			return CreateAssessmentResultTask(AssessmentSeverity.Warning, SubheadingKeywordConstants.Contain.Localization.NotFound, totalMaxScore, normalizedPercentage, null, assessmentDetails);
		}

		return CreateAssessmentResultTask(AssessmentSeverity.Pass, SubheadingKeywordConstants.Contain.Localization.Contained, totalMaxScore, normalizedPercentage);
	}

	protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(IPageAssessmentContext context, string localizationKey, Dictionary<string, object> messageData = null)
	{
		return CreateAssessmentDetails(localizationKey, messageData: messageData);
	}

	/// <summary>
	/// Returns false when no lists are passed. Each level is copied into a new list with a
	/// collection spread before the extension tests it against the keyword words. A true result
	/// from any level returns at once.
	/// </summary>
	protected static bool IsKeywordInSubheadings(IReadOnlyList<string> keywordWords, params IReadOnlyList<string>[] subheadingsLists)
	{
		if (subheadingsLists.Length == 0)
		{
			return false;
		}

		foreach (var subheading in subheadingsLists)
		{
			if (keywordWords.IsKeywordInContentList([.. subheading]))
			{
				return true;
			}
		}

		return false;
	}
}
