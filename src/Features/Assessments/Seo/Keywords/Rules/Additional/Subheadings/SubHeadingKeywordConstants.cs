/*
 * String keys for the subheading keyword check: subject "subheading", the "contain" check type,
 * localization keys for the found and not-found results, and a keyword data key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Additional.Subheadings;

internal class SubheadingKeywordConstants
{
	public const string Subject = "subheading";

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
