/*
 * Assembly-internal strings for the chat API's server-sent event stream: the content type and line
 * prefixes, plus error codes, failure reasons, JSON property names and stream event names.
 */
namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

internal static class ChatApiConstants
{
    public const string EventStreamContentType = "text/event-stream";
    /// <summary>
    /// Each prefix includes the single space after the colon, so a line such as data: {...} starts
    /// with DataPrefix and the payload begins right after its six characters.
    /// </summary>
    public const string EventPrefix = "event: ";
    public const string DataPrefix = "data: ";

    public static class ErrorCodes
    {
        public const string ChatUserRequired = "chat_user_required";
        public const string ChatServiceBusy = "chat_service_busy";
        public const string RateLimited = "rate_limited";
        /// <summary>
        /// ContextLimitExceeded and ContextLengthExceeded are distinct codes with different
        /// strings, so a check for one does not match the other.
        /// </summary>
        public const string ContextLimitExceeded = "context_limit_exceeded";
        public const string ContextLengthExceeded = "context_length_exceeded";
        public const string ModelConfigurationChanged = "model_configuration_changed";
        public const string ResponseIncomplete = "response_incomplete";
        public const string RequestTimeout = "request_timeout";
        public const string EmptyResponse = "empty_response";
        public const string InvalidAiOutput = "invalid_ai_output";
    }

    public static class FailureReasons
    {
        public const string ServicePaymentRequired = "service_payment_required";
        public const string ServiceUnauthorized = "service_unauthorized";
        public const string InvalidChatResponse = "invalid_chat_response";
        public const string InvalidStreamEvent = "invalid_stream_event";
        public const string ServiceUnreachable = "service_unreachable";
        public const string MissingCompletedResponse = "missing_completed_response";
    }

    public static class JsonPropertyNames
    {
        public const string Code = "code";
        public const string Reason = "reason";
        public const string Usage = "usage";
        public const string ModelProfile = "modelProfile";
    }

    public static class StreamEventTypes
    {
        public const string Delta = "delta";
        public const string Completed = "completed";
        public const string Failed = "failed";
    }
}
