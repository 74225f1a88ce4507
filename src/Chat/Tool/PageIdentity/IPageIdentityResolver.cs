/*
 * Internal contract that resolves the identity of the page in a tool execution context.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageIdentity;

internal interface IPageIdentityResolver
{
    Task<PageIdentityChatResult> GetIdentityAsync(
        ChatToolExecutionContext context,
        CancellationToken cancellationToken);
}
