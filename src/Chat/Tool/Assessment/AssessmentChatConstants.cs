/*
 * Constants for the four assessment chat tools. They hold the tool names, argument names, the
 * allowed values for target, scope, assessment type, grouping and sorting, the fallback statuses
 * and the error codes. Values go to and from the model as plain strings, so changing any text
 * changes the contract that tool schemas and results present.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Assessment;

internal static class AssessmentChatConstants
{
    /// <summary>
    /// Cap on search_text length; the search console constants use the same 256.
    /// </summary>
    public const int MaximumSearchTextLength = 256;
    /// <summary>
    /// Kept outside AssessmentTypes, so it is not one of the four concrete type values.
    /// </summary>
    public const string AllSupportedTypes = "all_supported_types";

    public static class AssessmentTypes
    {
        public const string Seo = "seo";
        public const string Accessibility = "accessibility";
        public const string Performance = "performance";
        public const string Security = "security";
    }

    public static class ErrorCodes
    {
        public const string InvalidArguments = "invalid_arguments";
        public const string PageContextRequired = "page_context_required";
        public const string InvalidTarget = "invalid_target";
        public const string PageNotFound = "page_not_found";
        public const string NoAuthorizedAssessmentProfile = "no_authorized_assessment_profile";
        public const string AssessmentQueryFailed = "assessment_query_failed";
        /// <summary>
        /// The only error code that names a scope, pairing the affected pages tool with
        /// Scopes.Site.
        /// </summary>
        public const string AffectedPagesNotSupportedForSiteScope = "affected_pages_not_supported_for_site_scope";
    }

    public static class GroupBy
    {
        public const string Severity = "severity";
        public const string Priority = "priority";
        public const string Responsibility = "responsibility";
        public const string Rule = "rule";
    }

    public static class ParameterNames
    {
        public const string Target = "target";
        public const string ContentId = "content_id";
        public const string Language = "language";
        public const string AssessmentType = "assessment_type";
        public const string IncludePassed = "include_passed";
        public const string IncludeHistory = "include_history";
        public const string GroupBy = "group_by";
        public const string Limit = "limit";
        public const string RuleId = "rule_id";
        public const string Scope = "scope";
        public const string Page = "page";
        public const string PageSize = "page_size";
        public const string SearchText = "search_text";
        public const string SortBy = "sort_by";
        public const string SortDesc = "sort_desc";
    }

    /// <summary>
    /// Scopes.Page has the same text as ParameterNames.Page, but one is an argument value and the
    /// other an argument name.
    /// </summary>
    public static class Scopes
    {
        public const string Page = "page";
        public const string Site = "site";
    }

    /// <summary>
    /// Unlike every other value in this class these are camelCase, so callers must send them
    /// exactly as written.
    /// </summary>
    public static class SortBy
    {
        public const string CheckCount = "checkCount";
        public const string SiteName = "siteName";
        public const string Title = "title";
        public const string Score = "score";
        public const string ModifiedDate = "modifiedDate";
    }

    /// <summary>
    /// Both status values are snake_case strings kept apart from ErrorCodes.
    /// </summary>
    public static class Statuses
    {
        public const string Unknown = "unknown";
        public const string NotScanned = "not_scanned";
    }

    /// <summary>
    /// Targets.ContentId has the same text as ParameterNames.ContentId, so the target value and the
    /// argument that carries the id read alike.
    /// </summary>
    public static class Targets
    {
        public const string Current = "current";
        public const string ContentId = "content_id";
    }

    public static class ToolNames
    {
        public const string GetPageAssessment = "get_page_assessment";
        public const string GetSiteAssessmentSummary = "get_site_assessment_summary";
        public const string GetAssessmentAffectedPages = "get_assessment_affected_pages";
        public const string ListAssessmentPages = "list_assessment_pages";
    }
}
