/*
 * Defines the fixed set of chat tool scopes. Each scope pairs a stable snake_case Id with a
 * description of what the tool reads and what it never does. Tools expose one of these through
 * IChatTool.Scope. The descriptions spell out limits such as current site, current page, already
 * synchronized data or authorized profiles, and say that nothing is scanned or changed. Scopes are
 * static readonly instances created once per process.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

/// <summary>
/// As a record, two scopes with equal Id and Description compare equal.
/// </summary>
internal sealed record ChatToolScope(
    string Id,
    string Description);

internal static class ChatToolScopes
{
    /// <summary>
    /// An Id is not derived from its field name, and this one is the short form "query_gsc", so
    /// renaming the field leaves the Id unchanged.
    /// </summary>
    public static readonly ChatToolScope QueryGoogleSearchConsole = new(
        "query_gsc",
        "Analyze already-synchronized Google Search Console page and query data. Explain clicks, impressions, and CTR over supported date ranges. GSC does not provide users or sessions, unsynchronized data, or causal explanations.");

    /// <summary>
    /// The two GA4 scopes differ in reach: this one covers only the current page, and the next
    /// covers only site-wide aggregates for the current site.
    /// </summary>
    public static readonly ChatToolScope ReadPageGa4Insights = new(
        "read_page_ga4_insights",
        "Read GA4 audience, content engagement, events, links, and downloads for the current CMS page using the existing page GA4 reporting service. This does not modify data or query arbitrary pages.");

    public static readonly ChatToolScope ReadSiteGa4Insights = new(
        "read_site_ga4_insights",
        "Read aggregate GA4 traffic acquisition metrics for the current CMS site using its configured GA4 mapping and existing traffic acquisition dashboard service. This does not query arbitrary sites or pages.");

    /// <summary>
    /// This scope reports only which ranges and granularities exist, not metric values, so it pairs
    /// with the query scope above.
    /// </summary>
    public static readonly ChatToolScope InspectGoogleSearchConsoleCapacity = new(
        "gsc_capacity",
        "Inspect which already-synced Google Search Console date ranges and granularities are available for queries. This does not return GSC metrics.");

    /// <summary>
    /// The identity and metadata scopes both stop short of page content. Reading rendered text
    /// belongs to get_page_content.
    /// </summary>
    public static readonly ChatToolScope CurrentPageIdentity = new(
        "get_current_page_identity",
        "Identify the page currently open in the CMS editor using its validated content ID, GUID, CMS name, content type, public URL, and language. This does not read or edit page content.");

    public static readonly ChatToolScope CurrentPageMetadata = new(
        "get_current_page_metadata",
        "Read metadata for the current CMS page, including the loaded version's publish state and audit fields, plus its parent breadcrumb. This does not read or edit page content.");

    public static readonly ChatToolScope ReadPageContent = new(
        "get_page_content",
        "Read rendered text from a CMS page in preview or published state after validating site and CMS Read access. Output is bounded. This does not modify content.");

    /// <summary>
    /// Its "directly linked" wording matches the default direct_page_links coverage scope in the
    /// issue report result.
    /// </summary>
    public static readonly ChatToolScope PageContentIssues = new(
        "get_page_content_issues",
        "Read stored ContentIssue records directly linked to one CMS page and language from the current site's saved data. This does not scan or change content.");

    /// <summary>
    /// The two scopes that follow read counts and pages across the whole site, whereas
    /// get_page_content_issues reads one page.
    /// </summary>
    public static readonly ChatToolScope GetContentIssueSummary = new(
        "get_content_issue_summary",
        "Read an aggregate count of saved ContentIssue records for the current site and language. This does not scan or change content.");

    public static readonly ChatToolScope ListContentIssuePages = new(
        "list_content_issue_pages",
        "List pages on the current site that have saved ContentIssue records for selected types and language. Results are paginated and ordered by matching issue count. This does not scan or change content.");
    /// <summary>
    /// The four assessment scopes all stay within the caller's authorized profiles and never start
    /// a scan.
    /// </summary>
    public static readonly ChatToolScope GetPageAssessment = new(
        "get_page_assessment",
        "Read saved SEO, accessibility, performance, or security assessment results for one page and language, within the caller's authorized profiles. This does not start a scan or change content.");

    public static readonly ChatToolScope GetSiteAssessmentSummary = new(
        "get_site_assessment_summary",
        "Read an aggregate summary of saved SEO, accessibility, performance, or security assessment results for the current site and the caller's authorized profiles. This does not start a scan or change content.");

    public static readonly ChatToolScope GetAssessmentAffectedPages = new(
        "get_assessment_affected_pages",
        "Read the pages affected by one saved assessment rule for the current site and language, within the caller's authorized profiles. This does not start a scan or change content.");

    /// <summary>
    /// This is the only assessment scope whose description offers search and sorting, including by
    /// score.
    /// </summary>
    public static readonly ChatToolScope ListAssessmentPages = new(
        "list_assessment_pages",
        "List saved assessment results for pages on the current site and the caller's authorized profiles. Search and sort the paginated results, including by assessment score. This does not start a scan or change content.");
}
