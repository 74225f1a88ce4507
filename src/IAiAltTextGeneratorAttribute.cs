/*
 * Marks an AI assistant attribute that generates the image alt text of the property it sits on;
 * AiAttributeTypesResolver finds its implementations by this interface.
 */
namespace Dorvatix.CMS.AiAssistant;

public interface IAiAltTextGeneratorAttribute : IAiAssistantAttribute
{
}
