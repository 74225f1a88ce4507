/*
 * Holds just a model name, empty unless set.
 */
namespace Dorvatix.CMS.AiAssistant.Configuration;

public class OpenAiModelOptions
{
    public string Name { get; set; } = string.Empty;
}
