/*
 * Holds the AI chat's constants: limits and timings, response headers and media types, texts
 * injected into the model conversation, and string codes for stages, statuses, stream events and
 * errors. Every value is a const, so it is inlined at compile time and any other assembly using it
 * keeps the old value until rebuilt. Renaming a constant leaves its string unchanged, while
 * editing a value changes every comparison and message built from it. For example, formatting the
 * truncation note with 8000 and 20000 gives "this tool output was 20000 characters, over the
 * 8000-character limit".
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ChatConstants
{
    /// <summary>
    /// These are plain ints whose unit is set by the name suffix (Hours, Seconds, Minutes) or by
    /// the name itself. No fractional interval can be expressed here.
    /// </summary>
    public const int MaxMessageLength = 12000;
    public const int ConversationMessagePageSize = 10;
    public const int CleanupBatchSize = 100;
    /// <summary>
    /// At 24 hours, the inactivity period equals 1440 minutes, against a one-minute cleanup
    /// interval and a five-minute retry delay.
    /// </summary>
    public const int InactivityHours = 24;
    public const int StreamHeartbeatSeconds = 15;
    public const int MetadataTimeoutSeconds = 15;
    public const int MaximumOperationTimeoutMinutes = 5;
    public const int LeaseMinutes = 10;
    public const int CleanupIntervalMinutes = 1;
    public const int CleanupRetryMinutes = 5;
    public const int MaximumQueuedOrRunning = 100;
    /// <summary>
    /// The stored-items total of 100000 is ten times the per-conversation cap of 10000.
    /// </summary>
    public const int MaximumConversationItems = 10000;
    public const int MaximumStoredItemsTotal = 100000;
    public const int ReservedItemsPerExecution = 64;
    public const int SendRateWindowSeconds = 60;
    public const int MinimumToolOutputLength = 1000;

    // {0} is the per-tool output cap and {1} the actual output length.
    public const string TruncatedToolOutputNoteTemplate =
        "\n\n" +
        "[Truncated by the CMS: this tool output was " +
        "{1} characters, over the {0}-character limit, so only the beginning is shown. " +
        "Do not guess the missing part. If you need it, call the tool again with a shorter " +
        "period, fewer rows or a narrower query.]";
    /// <summary>
    /// The hyphen is part of the value, so "pending-" followed by 42 gives "pending-42".
    /// </summary>
    public const string PendingMessageIdPrefix = "pending-";
    /// <summary>
    /// This header is sent with the value "no", which asks a buffering reverse proxy to pass
    /// event-stream chunks straight through instead of holding them.
    /// </summary>
    public const string StreamBufferingHeader = "X-Accel-Buffering";
    public const string StreamBufferingDisabledValue = "no";
    /// <summary>
    /// The pieces are joined without added spaces, so each piece must keep its trailing space.
    /// Formatting with 4000 gives "no longer than 4000 characters".
    /// </summary>
    public const string OutputRepairInstructionTemplate = "Your previous draft was incomplete or failed output validation. Return a non-empty answer " +
            "no longer than {0} characters. Use the conversation and tool results already " +
            "present. Do not call tools, repeat side effects, or mention this validation " +
            "instruction.";

    public const string ConversationContextMarker = "[Dorvatix CMS AI Assistant conversation context]";
    /// <summary>
    /// RequestVerificationToken matches the default header name of ASP.NET Core antiforgery.
    /// </summary>
    public const string DefaultAntiforgeryHeader = "RequestVerificationToken";
    /// <summary>
    /// no-store is the Cache-Control directive that forbids any cache from keeping the response.
    /// </summary>
    public const string NoStore = "no-store";
    /// <summary>
    /// text/event-stream is the media type for server-sent events.
    /// </summary>
    public const string EventStreamContentType = "text/event-stream";
    /// <summary>
    /// This is a ready-made JSON object with status, error and message fields. It contains literal
    /// braces and no placeholders, so passing it through string.Format would throw, and any edit
    /// must keep the escaped quotes balanced.
    /// </summary>
    public const string InterruptedToolOutput =
        "{\"status\":\"interrupted\",\"error\":\"result_not_submitted\"," +
        "\"message\":\"This previous tool call has no submitted result. Do not infer its result " +
            "or repeat it unless the user asks.\"}";

    /// <summary>
    /// The stages are declared in the order load, resolve, validate, append, generate, but nothing
    /// here enforces that order.
    /// </summary>
    public static class ExecutionStages
    {
        public const string LoadConversation = "load_conversation";
        public const string ResolveConnector = "resolve_connector";
        public const string ValidateLicense = "validate_license";
        public const string AppendUserMessage = "append_user_message";
        public const string GenerateResponse = "generate_response";
    }

    /// <summary>
    /// Cancelling, cancelled, completed and failed are spelled the same as the matching stream
    /// event types below, so editing one side breaks that equality.
    /// </summary>
    public static class ExecutionStatuses
    {
        public const string Queued = "queued";
        public const string Running = "running";
        public const string Cancelling = "cancelling";
        public const string Cancelled = "cancelled";
        public const string Completed = "completed";
        public const string Failed = "failed";
    }

    public static class ProcessingKinds
    {
        public const string Message = "message";
        public const string Compaction = "compaction";
    }

    /// <summary>
    /// Snapshot, delta and heartbeat exist only as stream events and have no matching execution
    /// status.
    /// </summary>
    public static class StreamEventTypes
    {
        public const string Snapshot = "snapshot";
        public const string Delta = "delta";
        public const string Cancelling = "cancelling";
        public const string Cancelled = "cancelled";
        public const string Completed = "completed";
        public const string Failed = "failed";
        public const string Heartbeat = "heartbeat";
    }
}

/// <summary>
/// Each value is the snake_case form of its constant's name. The three values split across two
/// lines are wrapped only for width and are still single literals.
/// </summary>
internal static class ChatErrorCodes
{
    public const string ChatNotEnabled = "chat_not_enabled";
    public const string NotConfigured = "not_configured";
    public const string UnsupportedConnector = "unsupported_connector";
    public const string Unauthorized = "unauthorized";
    public const string ChatUserIdentityRequired = "chat_user_identity_required";
    public const string InvalidConversation = "invalid_conversation";
    public const string SiteUnavailable = "site_unavailable";
    public const string PageOutsideSite = "page_outside_site";
    public const string InvalidExecution = "invalid_execution";
    public const string LicenseRequired = "license_required";
    public const string ConversationBusy = "conversation_busy";
    public const string ChatBusy = "chat_busy";
    public const string SystemQueueFull = "system_queue_full";
    public const string RequestTimeout = "request_timeout";
    public const string ProcessingInterrupted = "processing_interrupted";
    public const string RequestFailed = "request_failed";
    public const string ProviderError = "provider_error";
    public const string ResponseIncomplete = "response_incomplete";
    public const string EmptyResponse = "empty_response";
    public const string InvalidAiOutput = "invalid_ai_output";
    public const string ExecutionLimit = "execution_limit";
    public const string ConversationStorageLimit = "conversation_storage_limit";
    public const string ContextLimitExceeded = "context_limit_exceeded";
    public const string ContextEstimationUnavailable =
        "context_estimation_unavailable";
    public const string ProviderConfigurationChanged =
        "provider_configuration_changed";
    public const string ModelConfigurationChanged =
        "model_configuration_changed";
    public const string RateLimited = "rate_limited";
    public const string TokenLimit = "token_limit";
}

/// <summary>
/// These two output validation reasons are distinct strings from the ChatErrorCodes values, such as
/// invalid_ai_output.
/// </summary>
internal static class ChatOutputValidationErrors
{
    public const string AnswerEmpty = "answer_empty";
    public const string AnswerTooLong = "answer_too_long";
}

/// <summary>
/// Tool-call error codes; permission_denied, query_failed and the rest have no counterpart in
/// ChatErrorCodes.
/// </summary>
internal static class ChatToolErrors
{
    public const string UnknownTool = "unknown_tool";
    public const string ToolNotAllowed = "tool_not_allowed";
    public const string ToolNotConfigured = "tool_not_configured";
    public const string PermissionDenied = "permission_denied";
    public const string QueryFailed = "query_failed";
}
