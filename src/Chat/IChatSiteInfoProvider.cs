/*
 * Internal contract that builds a text section from a tool execution context.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

internal interface IChatSiteInfoProvider
{
    Task<string> GetSectionAsync(ChatToolExecutionContext context, CancellationToken cancellationToken);
}
