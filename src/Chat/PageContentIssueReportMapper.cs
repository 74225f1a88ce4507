/*
 * Builds one editor-facing report entry from a group of projected rows that describe the same
 * content issue, then derives summary counts from a set of such entries. Map takes the first row
 * for the shared issue fields. It uses every row in the group to detect disagreement about
 * resolution and to collect source profiles. GetReviewStatus and GetWorkBucket turn the raw status
 * and generation codes into string labels. The issue type name conversions work as a pair, so
 * parsed and emitted names line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class PageContentIssueReportMapper {
    private const int SuggestedTextLimit = 1000;
    private const int WorkflowMessageLimit = 300;

    /// <summary>
    /// The mappings collection must not be empty: First and resolutionValues[0] both depend on at
    /// least one row.
    /// </summary>
    public static PageContentIssueDetail Map(
        IReadOnlyCollection<ContentIssueProjected> mappings,
        IReadOnlyDictionary<Guid, IssuePage> issuePagesById,
        IReadOnlyDictionary<Guid, SiteProfile> profilesById,
        bool includeSuggestedText) {

        var issue = mappings.First();
        // When rows disagree, for example one row resolved and one not, Distinct yields [true,
        // false] and the state becomes "conflict".
        var resolutionValues = mappings.Select(mapping => mapping.IsResolved).Distinct().ToArray();
        var hasConflict = resolutionValues.Length > 1;
        var resolutionState = hasConflict ? "conflict" : resolutionValues[0] ? "resolved" : "unresolved";
        var reviewStatus = GetReviewStatus(issue.Status);
        var workBucket = GetWorkBucket(issue, hasConflict, reviewStatus, resolutionState);
        var suggestedText = includeSuggestedText
            ? Truncate(issue.SuggestedText, SuggestedTextLimit)
            : (null, false);
        // The workflow message is gated by the same flag as the suggested text, so both are
        // omitted together.
        var workflowMessage = includeSuggestedText
            ? Truncate(issue.Message, WorkflowMessageLimit)
            : (null, false);
        // Rows whose page is missing from issuePagesById, and pages whose profile is missing from
        // profilesById, are skipped rather than failing. Duplicates collapse, and the result is
        // sorted so the output order is stable.
        var profileIds = mappings
            .Select(mapping => mapping.IssuePageId)
            .Where(issuePagesById.ContainsKey)
            .Select(issuePageId => issuePagesById[issuePageId].SiteProfileId)
            .Where(profilesById.ContainsKey)
            .Distinct()
            .OrderBy(profileId => profileId)
            .ToList();

        return new PageContentIssueDetail {
            IssueId = issue.Id,
            TypeValue = Enum.IsDefined(typeof(ContentIssueType), issue.ContentIssueType)
                ? (ContentIssueType)issue.ContentIssueType
                : (ContentIssueType)(-1),
            Location = new PageContentIssueLocation {
                OwnerContentId = issue.OwnerContentId,
                TargetContentId = issue.GetEffectiveTargetContentId(),
                Property = issue.TargetPropertyName
            },
            ResolutionState = resolutionState,
            ReviewStatus = reviewStatus,
            WorkBucket = workBucket,
            HasSuggestedText = !string.IsNullOrWhiteSpace(issue.SuggestedText),
            HasWorkflowError = issue.MessageSeverity == 0,
            SourceProfileIds = profileIds,
            SuggestedText = suggestedText.Item1,
            SuggestedTextTruncated = suggestedText.Item2,
            WorkflowMessage = workflowMessage.Item1,
            WorkflowMessageTruncated = workflowMessage.Item2
        };
    }

    /// <summary>
    /// The input is materialized once, so a lazy sequence is enumerated only a single time for all
    /// the counts.
    /// </summary>
    public static PageContentIssueSummary BuildSummary(IEnumerable<PageContentIssueDetail> issues) {
        var items = issues.ToList();
        return new PageContentIssueSummary {
            MatchedUniqueIssues = items.Count,
            ByType = items
                .GroupBy(issue => GetIssueTypeName(issue.TypeValue), StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => group.Count(), StringComparer.Ordinal),
            ByWorkBucket = items
                .GroupBy(issue => issue.WorkBucket, StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => group.Count(), StringComparer.Ordinal),
            WithWorkflowError = items.Count(issue => issue.HasWorkflowError)
        };
    }

    public static bool TryParseIssueType(string? value, out ContentIssueType issueType) {
        // Matching is case-insensitive because the input is lowercased first. Null or unmatched
        // text falls through to -1, and the return value reports whether the result is a defined
        // member.
        issueType = value?.ToLowerInvariant() switch {
            "alt_text" => ContentIssueType.AltText,
            "meta_title" => ContentIssueType.MetaTitle,
            "meta_description" => ContentIssueType.MetaDescription,
            "introduction" => ContentIssueType.Introduction,
            "faq" => ContentIssueType.Faq,
            _ => (ContentIssueType)(-1)
        };
        return Enum.IsDefined(typeof(ContentIssueType), issueType);
    }

    /// <summary>
    /// Produces the same names that TryParseIssueType accepts, so a name written here parses back
    /// to the same member.
    /// </summary>
    public static string GetIssueTypeName(ContentIssueType type) => type switch {
        ContentIssueType.AltText => "alt_text",
        ContentIssueType.MetaTitle => "meta_title",
        ContentIssueType.MetaDescription => "meta_description",
        ContentIssueType.Introduction => "introduction",
        ContentIssueType.Faq => "faq",
        _ => "unknown"
    };

    /// <summary>
    /// Integers that are not defined members return "unknown", and so do defined members that are
    /// not listed.
    /// </summary>
    public static string GetProfileCategoryName(int category) =>
        Enum.IsDefined(typeof(SiteProfileCategory), category)
            ? (SiteProfileCategory)category switch {
                SiteProfileCategory.AltText => "alt_text",
                SiteProfileCategory.Metadata => "metadata",
                SiteProfileCategory.Faq => "faq",
                _ => "unknown"
            }
            : "unknown";

    /// <summary>
    /// Any code other than 0, 1 or 2 yields "unknown", which GetWorkBucket then routes to
    /// needs_verification.
    /// </summary>
    private static string GetReviewStatus(int status) => status switch {
        0 => "not_reviewed",
        1 => "hold",
        2 => "approved",
        _ => "unknown"
    };

    private static string GetWorkBucket(
        ContentIssue issue,
        bool hasConflict,
        string reviewStatus,
        string resolutionState) {

        // Checks run in priority order, and the first match wins. Conflicting resolution, an
        // unknown review status or an undefined generation type all override everything else.
        if (hasConflict
            || reviewStatus == "unknown"
            || issue.GenerationType.HasValue
                && !Enum.IsDefined(typeof(GenerationType), issue.GenerationType.Value)) {
            return "needs_verification";
        }
        if (resolutionState == "resolved") {
            return "resolved";
        }
        // Approval on an issue that is still unresolved is sent back for verification.
        if (reviewStatus == "approved") {
            return "needs_verification";
        }
        if (reviewStatus == "hold") {
            return "on_hold";
        }
        if (issue.GenerationType == (int)GenerationType.UserEdited) {
            return "needs_verification";
        }
        // Example: status 0, unresolved, generation type null and non-blank suggested text gives
        // "awaiting_review".
        return string.IsNullOrWhiteSpace(issue.SuggestedText)
            ? "not_prepared"
            : "awaiting_review";
    }

    private static (string? Text, bool Truncated) Truncate(string? text, int maximumLength) {
        // Null passes through marked as not truncated. For example, a 1200-character text with a
        // limit of 1000 returns its first 1000 characters and true.
        if (text == null || text.Length <= maximumLength) {
            return (text, false);
        }
        return (text[..maximumLength], true);
    }
}
