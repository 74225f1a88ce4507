/*
 * Snake_case string keys naming the work buckets for content issues. Resolved has the same text as
 * ContentIssueResolutionStates.Resolved.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

internal static class ContentIssueWorkBuckets
{
    public const string NeedsVerification = "needs_verification";
    public const string Resolved = "resolved";
    public const string OnHold = "on_hold";
    public const string AwaitingReview = "awaiting_review";
    public const string NotPrepared = "not_prepared";
}
