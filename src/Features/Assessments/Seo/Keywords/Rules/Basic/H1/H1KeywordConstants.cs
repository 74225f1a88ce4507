/*
 * String keys for the main-heading keyword check: subject "h1", the "contain" check type, and the
 * found and not-found localization keys.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.H1;

internal class H1KeywordConstants
{
	public const string Subject = "h1";

	public static class Contain
	{
		public const string CheckType = "contain";

		public static class Localization
		{
			public const string Contained = "contained";
			public const string NotFound = "notFound";
		}
	}
}
