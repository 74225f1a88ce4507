/*
 * Review progress of a page, including a partially resolved middle state.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

internal enum IssuePageStatus
{
    NotReviewed,
    PartialResolved,
    Resolved
}
