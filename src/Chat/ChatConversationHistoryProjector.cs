/*
 * Turns stored conversation items into the user and assistant messages shown in a chat. Project
 * walks the items in order and skips context summaries. Each user message closes the current turn,
 * whose buffered items go to AppendAssistantMessages before the user message is added. That helper
 * drops assistant messages that share a response id with a function call. It then emits completed
 * texts, plus one error entry when the turn's final assistant item is a failed or empty message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ChatConversationHistoryProjector
{
    public static List<AiChatMessage> Project(IReadOnlyList<AiChatConversationItem> items)
    {
        var messages = new List<AiChatMessage>();
        var turnItems = new List<AiChatConversationItem>();

        foreach (var item in items)
        {
            if (item.Type == "context_summary")
            {
                continue;
            }

            if (item.Type == "message" && item.Role == "user")
            {
                // Flushes the previous turn first so its assistant replies stay ahead of this user
                // message; Clear then starts a fresh buffer.
                AppendAssistantMessages(turnItems, messages);
                turnItems.Clear();

                if (!string.IsNullOrWhiteSpace(item.Text))
                {
                    messages.Add(new AiChatMessage
                    {
                        Id = item.Id,
                        Role = "user",
                        Text = item.Text
                    });
                }

                continue;
            }

            turnItems.Add(item);
        }

        // The last turn has no following user message, so it is flushed here; an empty buffer adds
        // nothing.
        AppendAssistantMessages(turnItems, messages);

        return messages;
    }

    private static void AppendAssistantMessages(
        IReadOnlyList<AiChatConversationItem> turnItems,
        ICollection<AiChatMessage> messages)
    {
        // These are the response ids that produced a function call; assistant messages from the
        // same response are filtered out below.
        var toolResponseIds = turnItems
            .Where(item => item.Type == "function_call")
            .Select(item => item.ResponseId)
            .Where(responseId => !string.IsNullOrWhiteSpace(responseId))
            .ToHashSet(StringComparer.Ordinal);

        var assistantItems = turnItems
            .Where(item => item.Role == "assistant" &&
                           (item.Type == "message" ||
                            item.Type == "function_call"))
            .Where(item => item.Type != "message" ||
                           string.IsNullOrWhiteSpace(item.ResponseId) ||
                           !toolResponseIds.Contains(item.ResponseId))
            .ToList();

        for (var index = 0; index < assistantItems.Count; index++)
        {
            var item = assistantItems[index];
            if (item.Type != "message")
            {
                continue;
            }

            var isCompletedMessage = item.Status is not "incomplete" and not "failed";
            if (isCompletedMessage && !string.IsNullOrWhiteSpace(item.Text))
            {
                messages.Add(new AiChatMessage
                {
                    Id = item.Id,
                    Role = "assistant",
                    Text = item.Text
                });

                continue;
            }

            // Only the final assistant item can become an error entry. For example, [failed
            // message, completed message] yields just the completed text, while a failed message
            // in last place yields an error.
            if (index == assistantItems.Count - 1)
            {
                messages.Add(new AiChatMessage
                {
                    Id = item.Id,
                    Role = "assistant",
                    IsError = true,
                    ErrorCode = item.ErrorCode
                });
            }
        }
    }
}
