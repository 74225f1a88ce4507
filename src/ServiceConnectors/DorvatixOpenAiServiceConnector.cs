/*
 * The OpenAI connector: text suggestions over OpenAiService's chat completions (see
 * OpenAiServiceConnectorBase), and chat over its responses endpoint with the configured text model.
 * The output ceiling is the fixed one OpenAiService sends; input tokens are estimated locally with
 * the estimator resolved for provider "OpenAI" and that model.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.OpenAI;
using Dorvatix.CMS.AiAssistant.OpenAI.Services;
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public class DorvatixOpenAiServiceConnector(
    OpenAiService openAiService,
    IOpenAiModelResolver modelResolver,
    IPromptRenderer promptRenderer,
    IChatInputTokenEstimatorResolver chatInputTokenEstimatorResolver,
    ILocalizationService localizationService)
    : OpenAiServiceConnectorBase(openAiService, modelResolver, promptRenderer, localizationService), IAiChatStreamingConnector
{
    public override string DisplayName => "OpenAI Service Connector";

    public int MaxOutputTokens => OpenAiConstants.MaxChatOutputTokens;

    private string ChatModel => ModelResolver.Resolve(AiServiceType.TextGeneration).Name;

    public AiChatInputEstimate EstimateInputTokens(AiChatRequest request, AiChatUsageBaseline baseline)
    {
        var estimator = chatInputTokenEstimatorResolver.Resolve(ChatInputTokenEstimators.OpenAiProviderName, ChatModel)
            ?? throw new AiChatProviderException("context_estimation_unavailable", "unsupported_model_estimator:" + ChatInputTokenEstimators.OpenAiProviderName + ":" + ChatModel);
        return estimator.Estimate(request, baseline, ChatInputTokenEstimatorResolver.GetModelKey(ChatInputTokenEstimators.OpenAiProviderName, ChatModel));
    }

    public Task<AiChatResponse> CompleteChatAsync(AiChatRequest request, CancellationToken cancellationToken = default)
    {
        return openAiService.CompleteChatAsync(request, ChatModel, cancellationToken);
    }

    public IAsyncEnumerable<AiChatStreamUpdate> StreamChatAsync(AiChatRequest request, CancellationToken cancellationToken = default)
    {
        return openAiService.StreamChatAsync(request, ChatModel, cancellationToken);
    }
}
