/*
 * Literal strings and limits for talking to the OpenAI Responses API: the endpoint path, request
 * and response JSON field names, message roles, content and item types, statuses, streaming event
 * names and rate-limit headers. The nested static classes only group the values; none holds state
 * or needs calls in any order. Every member is a public const, so its value is copied into each
 * compiled caller, and an assembly that references these must be rebuilt to see a changed value.
 */
namespace Dorvatix.CMS.AiAssistant.OpenAI;

public static class OpenAiConstants
{
    public const string ResponsesPath = "responses";
    public const string RequestIdHeader = "x-request-id";
    public const int MaxChatOutputTokens = 4096;
    public const int MaxDiagnosticLength = 128;

    public static class ChatMessageRoles
    {
        public const string System = "system";
        public const string User = "user";
        public const string Assistant = "assistant";
        public const string Developer = "developer";
    }

    public static class IncompleteReasons
    {
        public const string MaxOutputTokens = "max_output_tokens";
        public const string MissingCompletedEvent = "missing_completed_event";
    }

    public static class QueryParameters
    {
        public const string Include = "include";
    }

    public static class RequestFields
    {
        public const string Model = "model";
        public const string Instructions = "instructions";
        public const string MaxOutputTokens = "max_output_tokens";
        public const string Input = "input";
        public const string Tools = "tools";
        public const string ToolChoice = "tool_choice";
        public const string Stream = "stream";
        public const string Store = "store";
    }

    public static class ResponseContentTypes
    {
        public const string Message = "message";
        public const string AdditionalTools = "additional_tools";
        public const string InputText = "input_text";
        public const string OutputText = "output_text";
        public const string Text = "text";
        public const string Refusal = "refusal";
        public const string FunctionCall = "function_call";
        public const string FunctionCallOutput = "function_call_output";
        public const string Reasoning = "reasoning";
    }

    public static class ResponseFields
    {
        public const string Id = "id";
        public const string Status = "status";
        public const string IncompleteDetails = "incomplete_details";
        public const string Reason = "reason";
        public const string Error = "error";
        public const string Code = "code";
        public const string Output = "output";
        public const string Type = "type";
        public const string Content = "content";
        public const string Text = "text";
        public const string Refusal = "refusal";
        public const string Data = "data";
        public const string Role = "role";
        public const string HasMore = "has_more";
        public const string LastId = "last_id";
        public const string Deleted = "deleted";
        public const string Message = "message";
        public const string CallId = "call_id";
        public const string Name = "name";
        public const string Arguments = "arguments";
        public const string ResponseId = "response_id";
        public const string CreatedBy = "created_by";
        public const string EncryptedContent = "encrypted_content";
    }

    public static class ResponseMessageRoles
    {
        public const string System = "system";
        public const string Developer = "developer";
        public const string Assistant = "assistant";
        public const string User = "user";
    }

    public static class ResponseStatuses
    {
        public const string Completed = "completed";
        public const string Failed = "failed";
        public const string Incomplete = "incomplete";
    }

    public static class ResponseStreamEventTypes
    {
        public const string OutputTextDelta = "response.output_text.delta";
        public const string RefusalDelta = "response.refusal.delta";
        public const string Completed = "response.completed";
        public const string Failed = "response.failed";
        public const string Incomplete = "response.incomplete";
        public const string Error = "error";
    }

    public static class ToolChoices
    {
        public const string Auto = "auto";
    }

    public static class RateLimit
    {
        public const string RemainingRequests = "x-ratelimit-remaining-requests";
        public const string RemainingTokens = "x-ratelimit-remaining-tokens";
        public const string ResetRequests = "x-ratelimit-reset-requests";
        public const string ResetTokens = "x-ratelimit-reset-tokens";
    }

    public static class ToolTypes
    {
        public const string Function = "function";
    }
}
