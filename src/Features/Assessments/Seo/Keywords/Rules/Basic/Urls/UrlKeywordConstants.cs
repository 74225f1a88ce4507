/*
 * String keys for the URL keyword check: the subject, the "contain" check type, localization keys
 * for the found and not-found results, and a keyword data key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Urls;

internal class UrlKeywordConstants
{
	public const string Subject = "url";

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
