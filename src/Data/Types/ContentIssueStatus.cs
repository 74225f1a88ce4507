/*
 * Review states for a content issue; NotReviewed is the default 0.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum ContentIssueStatus
{
    NotReviewed,
    Hold,
    Approved,
    // The names the services and the issue queries use: 0 is an open issue (the chat report
    // calls it not_reviewed), 1 on hold, 2 resolved (approved and published); 3 is dismissed.
    Unresolved = NotReviewed,
    OnHold = Hold,
    Resolved = Approved,
    Ignored
}
