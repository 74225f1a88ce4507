/*
 * Verdict kinds a text validator can return for a piece of text.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

public enum TextIssueValidationType
{
    Resolved,
    Empty,
    InvalidLength
}
