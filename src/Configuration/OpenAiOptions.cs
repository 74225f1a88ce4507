/*
 * OpenAI connection settings: the API version defaults to v1 and the base URL to the public
 * endpoint, the key starts empty, and text and vision share one default model name.
 */
namespace Dorvatix.CMS.AiAssistant.Configuration;

public class OpenAiOptions
{
    public const string DefaultApiVersion = "v1";
    public const string DefaultApiBaseUrl = "https://api.openai.com/";

    public string ApiVersion { get; set; } = DefaultApiVersion;
    public string ApiBaseUrl { get; set; } = DefaultApiBaseUrl;
    public string ApiKey { get; set; } = string.Empty;
    public OpenAiModelOptions TextGenerationModel { get; set; } = new() { Name = "gpt-6-luna" };
    public OpenAiModelOptions VisionModel { get; set; } = new() { Name = "gpt-6-luna" };
}
