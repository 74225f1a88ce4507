/*
 * Lets every registered chat tool store the request data it needs from the current HTTP request.
 */
using Dorvatix.CMS.AiAssistant.Chat.Tool;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class ChatToolExecutionContextDataFactory(IEnumerable<IChatTool> tools)
{
    public ChatToolExecutionContextData Create(HttpContext httpContext)
    {
        var builder = new ChatToolExecutionContextDataBuilder();
        foreach (var tool in tools)
        {
            tool.StoreAdditionalData(builder, httpContext);
        }

        return builder.Build();
    }
}
