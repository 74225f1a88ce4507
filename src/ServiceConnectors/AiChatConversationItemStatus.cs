/*
 * String names for conversation item types and statuses. The type strings equal the OpenAI ones
 * apart from context_summary, and in_progress is the one status absent from
 * OpenAiConstants.ResponseStatuses.
 */
namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public static class AiChatConversationItemTypes
{
    public const string Message = "message";
    public const string FunctionCall = "function_call";
    public const string FunctionCallOutput = "function_call_output";
    public const string Reasoning = "reasoning";
    public const string ContextSummary = "context_summary";
}

public static class AiChatConversationItemStatuses
{
    public const string Completed = "completed";
    public const string Incomplete = "incomplete";
    public const string Failed = "failed";
    public const string InProgress = "in_progress";
}
