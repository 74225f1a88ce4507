/*
 * Review states for a content issue; NotReviewed is the default 0.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum ContentIssueStatus
{
    NotReviewed,
    Hold,
    Approved
}
