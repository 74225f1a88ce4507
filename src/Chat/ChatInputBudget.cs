/*
 * Valid only when the compaction threshold exceeds reply tokens plus the safety margin.
 */
using Dorvatix.CMS.AiAssistant.Configuration;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ChatInputBudget
{
    public static bool IsValid(ChatOptions chat, int maxOutputTokens) =>
        chat.CompactionThreshold > 0
        && chat.ContextSafetyMarginTokens >= 0
        && chat.CompactionThreshold - maxOutputTokens - chat.ContextSafetyMarginTokens > 0;
}
