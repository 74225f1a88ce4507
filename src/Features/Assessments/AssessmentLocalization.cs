/*
 * Joins a subject, a check type and an optional segment into dot-separated localization keys,
 * skipping blank parts; ("Title", "Length", "TooShort") gives "Title.Length.TooShort".
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

internal class AssessmentLocalization
{
    public static string BuildPrefix(string subject, string checkType)
    {
        if (string.IsNullOrWhiteSpace(subject))
        {
            return checkType;
        }

        if (string.IsNullOrWhiteSpace(checkType))
        {
            return subject;
        }

        return $"{subject}.{checkType}";
    }

    public static string BuildMessageKey(string subject, string checkType, string? segmentKey)
    {
        string prefix = BuildPrefix(subject, checkType);
        if (string.IsNullOrWhiteSpace(prefix))
        {
            // With subject and check type both blank, the segment key is returned unchanged.
            return segmentKey!;
        }

        if (string.IsNullOrWhiteSpace(segmentKey))
        {
            return prefix;
        }

        return $"{prefix}.{segmentKey}";
    }
}
