/*
 * Checks a finished answer: null or whitespace text gives answer_empty, and text over the limit
 * gives answer_too_long.
 */
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ChatOutputValidator
{
    /// <summary>
    /// Returns an error code for invalid output, or null when the output is acceptable.
    /// </summary>
    public static string Validate(string output, int maximumAnswerLength)
    {
        if (string.IsNullOrWhiteSpace(output))
        {
            return "answer_empty";
        }

        // A length equal to the limit passes; with limit 100, 100 characters pass and 101 fail.
        if (output!.Length > maximumAnswerLength)
        {
            return "answer_too_long";
        }

        return null;
    }
}
