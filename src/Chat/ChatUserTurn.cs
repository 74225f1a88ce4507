/*
 * Builds the items to append when the user writes again: a synthetic interrupted output for every
 * earlier tool call that has no output, followed by the user message. Only these new items are
 * returned, not existingItems. Call ids are compared ordinally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ChatUserTurn
{
    public static List<AiChatConversationItem> Build(
        IReadOnlyList<AiChatConversationItem> existingItems,
        AiChatConversationItem userMessage)
    {
        // Call ids that already have an output are collected here. Calls whose CallId is null or
        // empty are skipped below and get no closing output.
        var answeredCallIds = existingItems
            .Where(item => item.Type == "function_call_output")
            .Select(item => item.CallId)
            .ToHashSet(StringComparer.Ordinal);

        // A user message ends any interruption prompt. Close every prior local
        // tool action so their authoritative outcomes remain auditable without
        // presenting interrupted previews as committed work.
        var items = existingItems
            .Where(item =>
                item.Type == "function_call" &&
                !string.IsNullOrEmpty(item.CallId) &&
                !answeredCallIds.Contains(item.CallId))
            .Select(item => new AiChatConversationItem
            {
                Id = Guid.NewGuid().ToString("N"),
                Type = "function_call_output",
                CallId = item.CallId,
                Output = """
                    {"status":"interrupted","error":"result_not_submitted","message":"This previous tool call has no submitted result. Do not infer its result or repeat it unless the user asks."}
                    """,
                Status = "completed"
            })
            .ToList();
        // The user message goes last, so every open call is answered before the model sees the new
        // user text.
        items.Add(userMessage);

        return items;
    }
}
