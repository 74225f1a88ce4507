/*
 * Maps a service type to model options from configuration. Vision gets VisionModel; every other
 * value falls back to TextGenerationModel.
 */
using Dorvatix.CMS.AiAssistant.Configuration;

namespace Dorvatix.CMS.AiAssistant.OpenAI
{
    public class OpenAiModelResolver : IOpenAiModelResolver
    {
        private readonly DorvatixOptions _options;

        public OpenAiModelResolver(DorvatixOptions options)
        {
            _options = options;
        }

        public OpenAiModelOptions Resolve(AiServiceType serviceType)
        {
            return serviceType switch
            {
                AiServiceType.Vision => _options.OpenAi.VisionModel,
                _ => _options.OpenAi.TextGenerationModel
            };
        }
    }
}
