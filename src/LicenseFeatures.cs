/*
 * String constants naming license features. Being internal const, their values are copied into
 * each use in this assembly at compile time, and the value, not the field name, is what gets
 * compared.
 */
namespace Dorvatix.CMS.AiAssistant;

internal class LicenseFeatures
{
    internal const string ScanAltText = "ScanAltText";
    internal const string SuggestText = "SuggestText";
    internal const string SuggestTextForImage = "SuggestTextForImage";
    internal const string User = "User";
    internal const string AuthorizedEmails = "AuthorizedEmails";
    internal const string LanguageManager = "LanguageManager";
    internal const string BringYourOwnAI = "BringYourOwnAI";
    internal const string SeoManager = "SeoManager";
    internal const string SiteAssessment = "SiteAssessment";
    internal const string TrafficInsights = "TrafficInsights";
}
