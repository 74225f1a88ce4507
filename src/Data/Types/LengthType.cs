namespace Dorvatix.CMS.AiAssistant.Data.Types;

/// <summary>
/// Coarse length grading: Optimal, Short or Long; Optimal is the default 0.
/// </summary>
public enum LengthType
{
    Optimal,
    Short,
    Long
}
