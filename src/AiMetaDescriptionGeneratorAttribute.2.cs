/*
 * Presets MetaDescriptionPrompt as a property's prompt type; the string overload also records
 * source property names, comma-separated.
 */
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant;

public class AiMetaDescriptionGeneratorAttribute : AiAssistantAttribute
{
    public AiMetaDescriptionGeneratorAttribute()
    {
        Prompt = typeof(MetaDescriptionPrompt);
    }

    public AiMetaDescriptionGeneratorAttribute(string sourcePropertyName)
    {
        Prompt = typeof(MetaDescriptionPrompt);
        SourcePropertyName = sourcePropertyName;
    }
}
