/*
 * Request and result shapes for cancelling a single execution within a chat; the result adds a
 * status and error code to the shared usage fields.
 */
using Dorvatix.CMS.AiAssistant.Attributes;

namespace Dorvatix.CMS.AiAssistant.Chat;

public sealed class ChatCancelRequest
{
    [NotEmpty]
    public Guid ChatId { get; set; }
    [NotEmpty]
    public Guid ExecutionId { get; set; }
}

/// <summary>Result for a cancellation targeted by chat and execution IDs.</summary>
public sealed class ChatCancelResponse : ChatUsageResponse
{
    public string Status { get; set; }
    public string ErrorCode { get; set; }
}
