/*
 * Marks an AI assistant attribute that generates the meta title of the property it sits on;
 * AiAttributeTypesResolver finds its implementations by this interface.
 */
namespace Dorvatix.CMS.AiAssistant;

public interface IAiMetaTitleGeneratorAttribute : IAiAssistantAttribute
{
}
