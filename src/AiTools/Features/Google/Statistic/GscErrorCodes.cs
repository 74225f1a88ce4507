/*
 * Holds the shared error-code strings that Search Console tools report: a missing site or mapping,
 * no connection, no public URL, an unknown page or keyword, or a missing keyword. The codes are
 * lowercase snake_case constants, so callers must compare them by exact string.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public static class GscErrorCodes
{
    public const string SiteNotFound = "site_not_found";
    public const string SiteMappingNotFound = "site_mapping_not_found";
    public const string GscNotConnected = "gsc_not_connected";
    public const string PublicUrlNotFound = "public_url_not_found";
    public const string GscPageNotFound = "gsc_page_not_found";
    public const string GscKeywordNotFound = "gsc_keyword_not_found";
    public const string KeywordRequired = "keyword_required";
}
