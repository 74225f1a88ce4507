using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

/// <summary>
/// Sends a chat request to the AI assistant. Either starts a new chat or continues an existing one.
/// </summary>
public sealed class ChatSendRequest
{
    /// <summary>
    /// Existing chat ID to continue; omit or set to null to start a new chat.
    /// </summary>
    public Guid? ChatId { get; set; }

    /// <summary>
    /// Optional CMS page context the user attached to this request.
    /// </summary>
    public ChatPageContextRequest? PageContext { get; set; }

    /// <summary>
    /// The user message to send to the AI assistant. Maximum length is 12000 characters.
    /// </summary>
    [Required]
    [StringLength(ChatConstants.MaxMessageLength)]
    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// Identifies the CMS page the user attached to a chat request.
/// </summary>
public sealed class ChatPageContextRequest
{
    /// <summary>
    /// The CMS content ID of the attached page.
    /// </summary>
    [StringLength(128)]
    public string ContentId { get; set; } = string.Empty;

    /// <summary>
    /// The editor's current language branch for the attached page.
    /// </summary>
    [StringLength(35)]
    public string Language { get; set; } = string.Empty;
}

/// <summary>
/// Contains the AI assistant's response.
/// </summary>
public sealed class ChatSendResponse : ChatUsageResponse
{
    /// <summary>
    /// The chat ID of the conversation the message belongs to.
    /// </summary>
    public Guid? ChatId { get; set; }

    /// <summary>
    /// Identifies the execution.
    /// </summary>
    public Guid? ExecutionId { get; set; }

    /// <summary>
    /// The AI assistant's ResponseId; null if the response did not contain one.
    /// </summary>
    public string ResponseId { get; set; }

    /// <summary>
    /// The assistant's text reply.
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Execution status.
    /// </summary>
    public string Status { get; set; }

    /// <summary>
    /// Error code returned by the upstream chat contract.
    /// </summary>
    public string ErrorCode { get; set; }

    /// <summary>
    /// Upstream error reference; null when absent.
    /// </summary>
    public string ErrorId { get; set; }

    /// <summary>
    /// Upstream provider HTTP status when known; null when unknown.
    /// </summary>
    public int? ProviderStatus { get; set; }

    /// <summary>
    /// Upstream failure reason; null when absent.
    /// </summary>
    public string ErrorReason { get; set; }
}
