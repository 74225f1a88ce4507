/*
 * Lists validation outcomes. Resolved has the value zero, so an unset field reads as Resolved.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

public enum IssueValidationType
{
    Resolved,
    Empty,
    InvalidLength
}
