/*
 * Members are declared Error, Warning, Info, so Error is the default value 0 and numeric order
 * runs from most to least severe.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

/// <summary>
/// Severity categorization for content quality validation messages.
/// <c>Error</c> – critical blocker (e.g. empty required field).
/// <c>Warning</c> – non-fatal quality concern (e.g. duplicate alt text across multiple images).
/// <c>Info</c> – supplementary notice for the user.
/// </summary>
public enum ContentIssueMessageSeverity
{
    Error,
    Warning,
    Info
}
