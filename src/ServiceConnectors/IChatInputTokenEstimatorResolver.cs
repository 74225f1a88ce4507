/*
 * Picks a token estimator by provider and model names.
 */
namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public interface IChatInputTokenEstimatorResolver
{
    IChatInputTokenEstimator Resolve(
        string provider,
        string model);
}
