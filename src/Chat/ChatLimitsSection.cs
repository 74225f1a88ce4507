/*
 * Builds the chat-limits instruction text for the model, with a fixed marker as its first line. It
 * picks either a no-tools wording or a full tool-budget wording from the chat options. Numbers use
 * invariant culture, so the text reads the same under every server locale.
 */
using Dorvatix.CMS.AiAssistant.Configuration;

using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ChatLimitsSection
{
    public const string Marker = "[Chat Limits]";

    public static string Format(ChatOptions chat)
    {
        // With MaximumAiCalls 5 this clause ends "at most 5 model calls", and either branch then
        // finishes the sentence.
        var aiCalls = $"You have a limited budget to answer one user message. The budget starts again with every new user message, so using it up now does not stop you from calling tools when the user writes next. You may make at most {chat.MaximumAiCalls.ToString(CultureInfo.InvariantCulture)} model calls";

        // A zero or negative tool limit drops all tool guidance and forbids tool calls outright.
        if (chat.MaximumToolCalls <= 0)
            return Marker + "\n" + aiCalls + ", and your final answer is one of them. Do not call any tool in this conversation.";

        return Marker + "\n"
            + aiCalls + ": each time you receive tool results and continue is one model call, and your final answer is one too. "
            + "You may make at most " + chat.MaximumToolCalls.ToString(CultureInfo.InvariantCulture) + " tool calls in total, shared by all tools. "
            + "Calls made in one response run one after another, and each still counts as a tool call. After each round of tool results the system tells you how much of this turn is spent. "
            + "A tool output longer than " + chat.MaximumToolOutputLength.ToString(CultureInfo.InvariantCulture) + " characters is cut, so ask for fewer results when a tool allows it.\n"
            + "Plan your tool use to stay within this budget: make independent calls in the same response, prefer the fewest calls that give a good answer, and when you cannot finish within the budget, answer with what you have and say what is missing.";
    }
}
