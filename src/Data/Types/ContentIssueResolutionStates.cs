/*
 * Lowercase string constants for content issue resolution states, used as text rather than as an
 * enum.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

internal static class ContentIssueResolutionStates
{
    public const string Unknown = "unknown";
    public const string Unresolved = "unresolved";
    public const string Resolved = "resolved";
    public const string Conflict = "conflict";
}
