/*
 * The Azure OpenAI connector: text suggestions over AzureOpenAiService's chat completions on the
 * configured deployment (see OpenAiServiceConnectorBase).
 */
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.OpenAI;
using Dorvatix.CMS.AiAssistant.OpenAI.Services;
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public class DorvatixAzureOpenAiServiceConnector(
    AzureOpenAiService azureOpenAiService,
    IOpenAiModelResolver modelResolver,
    IPromptRenderer promptRenderer,
    ILocalizationService localizationService)
    : OpenAiServiceConnectorBase(azureOpenAiService, modelResolver, promptRenderer, localizationService)
{
    public override string DisplayName => "Azure OpenAI Service Connector";
}
