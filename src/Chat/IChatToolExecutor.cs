/*
 * Internal contract that lists the tools and scopes offered in a chat mode and runs one tool call,
 * returning the result as a string.
 */
using Dorvatix.CMS.AiAssistant.Chat.Tool;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal interface IChatToolExecutor
{
    IReadOnlyList<ServiceConnectors.AiChatToolDefinition> GetAvailableTools(ChatMode mode);
    IReadOnlyList<ChatToolScope> GetAvailableScopes(ChatMode mode);

    Task<string> ExecuteAsync(
        ChatToolExecutionContext context,
        ServiceConnectors.AiChatToolCall call,
        ChatMode mode,
        CancellationToken cancellationToken);
}
