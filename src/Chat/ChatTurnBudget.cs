/*
 * Builds a developer message that tells the model how many tool and model calls it has used in the
 * current turn, and appends it to the context only directly after a tool result. Format writes the
 * counts with the invariant culture. It adds a stop instruction when NoToolCallFits says one more
 * tool call would break a limit. AddTo wraps that text in a conversation item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ChatTurnBudget
{
    public const string ItemId = "chat-budget";

    public static string Format(
        ChatOptions chat,
        int modelCalls,
        int toolCalls)
    {
        var text = string.Create(
            CultureInfo.InvariantCulture,
            $"Budget of this turn so far: {toolCalls} of {chat.MaximumToolCalls} tool calls made. This request is model call {modelCalls} of {chat.MaximumAiCalls}.");

        // Asking about a single extra call means the stop sentence appears once the limit is
        // reached, not exceeded: with MaximumToolCalls 5 and toolCalls 5, 5 + 1 > 5, so it is
        // added. It is also added when modelCalls equals MaximumAiCalls.
        if (NoToolCallFits(chat, modelCalls, toolCalls, requestedToolCalls: 1))
        {
            text += " No more tool calls are possible: answer now with what you have and say what is missing.";
        }

        return text;
    }

    public static bool NoToolCallFits(
        ChatOptions chat,
        int modelCalls,
        int toolCalls,
        int requestedToolCalls) =>
        modelCalls >= chat.MaximumAiCalls ||
        toolCalls + requestedToolCalls > chat.MaximumToolCalls;

    public static IReadOnlyList<AiChatConversationItem> AddTo(
        IReadOnlyList<AiChatConversationItem> contextItems,
        ChatOptions chat,
        int modelCalls,
        int toolCalls)
    {
        // The budget is only added when the last item is a tool output. An empty list, or one
        // ending in anything else, is returned unchanged.
        if (contextItems.Count == 0 ||
            contextItems[^1].Type != "function_call_output")
        {
            return contextItems;
        }

        var budget = new AiChatConversationItem
        {
            Id = ItemId,
            IsTurnBudget = true,
            Type = "message",
            Role = "developer",
            Text = Format(chat, modelCalls, toolCalls)
        };

        // Returns a new list, so the caller's list is never modified.
        return [.. contextItems, budget];
    }
}
