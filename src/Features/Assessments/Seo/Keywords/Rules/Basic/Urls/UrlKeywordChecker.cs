/*
 * Scores whether the page's public address carries the target keyword. The keyword is made into a
 * slug by UrlNormalizer and searched for inside the path segments. A missing keyword gives an
 * Error with keyword details, and a found one gives a bare Pass.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Features.Assessments;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Urls;

internal class UrlKeywordChecker : TargetKeywordIssueCheckerBase
{
	public static Guid IdValue = new("5fbe6782-1d38-4777-be5c-b74fe257166e");
	public const string IdRaw = "5fbe6782-1d38-4777-be5c-b74fe257166e";

	public override Guid Id => IdValue;
	public override string Subject => UrlKeywordConstants.Subject;
	public override string CheckType => UrlKeywordConstants.Contain.CheckType;
	public override ImpactWeight ImpactWeight => ImpactWeight.High;
	public override AssessmentPriority Priority => AssessmentPriority.Medium;

	/// <summary>
	/// The score inputs pass through unchanged. Only the failing branch builds details, and those
	/// details carry no content property path.
	/// </summary>
	public override Task<AssessmentResult> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
	{
		if (!UrlContainsKeyword(context.PublicUrl, context.NormalizedTargetKeyword))
		{
			var details = CreateTargetKeywordAssessmentDetails(context);
			var assessmentDetails = CreateAssessmentDetails(context, UrlKeywordConstants.Contain.Localization.NotFound, details);
			return CreateAssessmentResultTask(AssessmentSeverity.Error, UrlKeywordConstants.Contain.Localization.NotFound, totalMaxScore, normalizedPercentage, null, assessmentDetails);
		}

		return CreateAssessmentResultTask(AssessmentSeverity.Pass, UrlKeywordConstants.Contain.Localization.Contained, totalMaxScore, normalizedPercentage);
	}

	protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(IPageAssessmentContext context, string localizationKey, Dictionary<string, object> messageData = null)
	{
		return CreateAssessmentDetails(localizationKey, messageData: messageData);
	}

	/// <summary>
	/// Anything that is not an absolute URI, including a relative path or null, gives false. Host
	/// and query are ignored, and the slug must sit inside one segment, compared
	/// case-insensitively: "Running Shoes" becomes "running-shoes", which matches in
	/// /blog/best-running-shoes-guide/ but not in /running/shoes/.
	/// </summary>
	public static bool UrlContainsKeyword(string url, string keyword)
	{
		if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
		{
			return false;
		}

		var keywordUrl = UrlNormalizer.ToUrl(keyword);

		return uri.AbsolutePath
			.Split('/', StringSplitOptions.RemoveEmptyEntries)
			.Any(segment => segment.Contains(keywordUrl, StringComparison.OrdinalIgnoreCase));
	}
}
