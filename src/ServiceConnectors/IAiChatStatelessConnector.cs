/*
 * Answers a whole chat request in one call, states its output-token ceiling, and estimates input
 * tokens synchronously against a usage baseline.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public interface IAiChatStatelessConnector
{
    int MaxOutputTokens { get; }

    AiChatInputEstimate EstimateInputTokens(
        AiChatRequest request,
        AiChatUsageBaseline baseline);

    Task<AiChatResponse> CompleteChatAsync(
        AiChatRequest request,
        CancellationToken cancellationToken = default);
}
