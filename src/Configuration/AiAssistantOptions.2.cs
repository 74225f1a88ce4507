namespace Dorvatix.CMS.AiAssistant.Configuration;

public class AiAssistantOptions
{
    /// <summary>
    /// Bound from the "Dorvatix:AiAssistantOptions" section, for example the key
    /// "Dorvatix:AiAssistantOptions:ApiKey".
    /// </summary>
    public string Environment { get; set; } = EnvironmentNames.Production;
    public string ApiKey { get; set; } = string.Empty;
}
