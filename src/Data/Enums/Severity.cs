/*
 * Severity of a length band in the meta title and description options (LengthCriterion.Severity):
 * 0 correct, 1 warning, 2 error, the values the length checkers compare against.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Enums;

public enum Severity
{
    Correct,
    Warning,
    Error
}
