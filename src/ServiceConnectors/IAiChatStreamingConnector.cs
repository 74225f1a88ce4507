/*
 * Adds streamed updates to a stateless connector, so every streaming connector must also support
 * one-shot completion.
 */
using System.Collections.Generic;
using System.Threading;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public interface IAiChatStreamingConnector : IAiChatStatelessConnector
{
    IAsyncEnumerable<AiChatStreamUpdate> StreamChatAsync(
        AiChatRequest request,
        CancellationToken cancellationToken = default);
}
