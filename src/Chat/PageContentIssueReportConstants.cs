/*
 * Constants for the single page content issue report tool. They hold its tool and scope ids,
 * argument names, error codes, and the string values for issue types, profile categories,
 * resolution filters and states, review statuses, work buckets and target types. All are
 * snake_case text, matched exactly.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class PageContentIssueReportConstants
{
    public const string ToolName = "get_page_content_issues";
    /// <summary>
    /// Lacks the get_ prefix, so it is a different string from ToolName.
    /// </summary>
    public const string ScopeId = "page_content_issues";
    /// <summary>
    /// Fallback text, separate from every enumerated value below.
    /// </summary>
    public const string Unknown = "unknown";

    /// <summary>
    /// type and value sit beside target; TargetTypes holds the allowed type values current and
    /// content_id.
    /// </summary>
    public static class Arguments
    {
        public const string Target = "target";
        public const string Type = "type";
        public const string Value = "value";
        public const string Language = "language";
        public const string IssueTypes = "issue_types";
        public const string ResolutionFilter = "resolution_filter";
        public const string IncludeSuggestedText = "include_suggested_text";
        /// <summary>
        /// Offset and limit page the results here, unlike page and page_size in the list tool.
        /// </summary>
        public const string Offset = "offset";
        public const string Limit = "limit";
    }

    public static class Errors
    {
        public const string InvalidArguments = "invalid_arguments";
        public const string PageContextRequired = "page_context_required";
        public const string LanguageRequired = "language_required";
        public const string PageNotFound = "page_not_found";
        public const string DataUnavailable = "data_unavailable";
        public const string ContentIssueLookupFailed = "content_issue_lookup_failed";
    }

    /// <summary>
    /// Five issue types against three profile categories. alt_text and faq share their text with a
    /// category, while meta_title, meta_description and introduction have none of the same name.
    /// </summary>
    public static class IssueTypes
    {
        public const string AltText = "alt_text";
        public const string MetaTitle = "meta_title";
        public const string MetaDescription = "meta_description";
        public const string Introduction = "introduction";
        public const string Faq = "faq";
    }

    public static class ProfileCategories
    {
        public const string AltText = "alt_text";
        public const string Metadata = "metadata";
        public const string Faq = "faq";
    }

    /// <summary>
    /// Filters include all, while ResolutionStates swaps that for conflict.
    /// </summary>
    public static class ResolutionFilters
    {
        public const string Unresolved = "unresolved";
        public const string Resolved = "resolved";
        public const string All = "all";
    }

    public static class ResolutionStates
    {
        public const string Conflict = "conflict";
        public const string Resolved = "resolved";
        public const string Unresolved = "unresolved";
    }

    public static class ResultFields
    {
        public const string StoredContentIssues = "stored_content_issues";
        public const string CurrentSiteRecords = "current_site_records";
        public const string DirectPageLinks = "direct_page_links";
    }

    /// <summary>
    /// The review status is hold, but the matching work bucket is on_hold, so the two cannot be
    /// compared as the same string.
    /// </summary>
    public static class ReviewStatuses
    {
        public const string NotReviewed = "not_reviewed";
        public const string Hold = "hold";
        public const string Approved = "approved";
    }

    public static class TargetTypes
    {
        public const string Current = "current";
        public const string ContentId = "content_id";
    }

    public static class WorkBuckets
    {
        public const string NeedsVerification = "needs_verification";
        public const string Resolved = "resolved";
        public const string OnHold = "on_hold";
        public const string AwaitingReview = "awaiting_review";
        public const string NotPrepared = "not_prepared";
    }
}
