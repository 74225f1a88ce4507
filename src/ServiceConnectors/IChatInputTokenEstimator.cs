/*
 * An identified estimator of chat input tokens for a request, a usage baseline and a model key.
 */
namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public interface IChatInputTokenEstimator
{
    string EstimatorId { get; }

    AiChatInputEstimate Estimate(
        AiChatRequest request,
        AiChatUsageBaseline baseline,
        string modelKey);
}
