/*
 * String keys for the opening-text keyword check: subject "beginningContent", the "contain" check
 * type, localization keys for the found and not-found results, and a keyword data key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Content;

internal class BeginningContentKeywordConstants
{
	public const string Subject = "beginningContent";

	public static class Contain
	{
		public const string CheckType = "contain";

		public static class Localization
		{
			public const string Contained = "contained";
			public const string NotFound = "notFound";
		}
	}

	public static class AdditionalData
	{
		public static class AssessmentDetails
		{
			public const string Keyword = "keyword";
		}
	}
}
