/*
 * Difficulty levels numbered 1 to 4; the default value 0 matches no member.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum AssessmentDifficulty
{
    Easy = 1,
    Moderate,
    Hard,
    Expert
}
