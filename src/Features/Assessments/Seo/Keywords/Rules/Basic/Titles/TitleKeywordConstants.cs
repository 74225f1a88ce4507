namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Titles;

internal class TitleKeywordConstants
{
	public const string Subject = "title";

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
