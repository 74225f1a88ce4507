namespace Dorvatix.CMS.AiAssistant.Configuration;

public class DorvatixOptions
{
    /// <summary>
    /// Configuration section that DorvatixOptions is bound to at startup.
    /// </summary>
    public const string SectionName = "Dorvatix";

    public AiAssistantOptions AiAssistantOptions { get; set; } = new();
}
