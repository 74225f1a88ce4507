/*
 * Defines the contract that each chat tool implements: a definition, a group, a scope and an async
 * execution that returns a string result. Default members report the tool as configured, require
 * no context data keys and store no extra request data. A tool overrides these only when it needs
 * them.
 */
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal interface IChatTool
{
    AiChatToolDefinition Definition { get; }
    string ChatToolGroup { get; }
    ChatToolScope Scope { get; }
    bool IsConfigured => true;

    IReadOnlyCollection<ChatToolContextDataKey> RequiredContextDataKeys => [];

    void StoreAdditionalData(
        ChatToolExecutionContextDataBuilder builder,
        Microsoft.AspNetCore.Http.HttpContext httpContext)
    {
    }

    Task<string> ExecuteAsync(
        ChatToolExecutionContext context,
        AiChatToolCall call,
        CancellationToken cancellationToken);
}
