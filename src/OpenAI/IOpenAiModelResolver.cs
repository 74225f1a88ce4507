/*
 * Maps an AiServiceType to the OpenAiModelOptions for that service.
 */
using Dorvatix.CMS.AiAssistant.Configuration;

namespace Dorvatix.CMS.AiAssistant.OpenAI;

public interface IOpenAiModelResolver
{
    OpenAiModelOptions Resolve(AiServiceType serviceType);
}
