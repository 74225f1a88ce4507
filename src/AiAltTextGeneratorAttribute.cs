/*
 * Marks a property for generated alt text by presetting AltTextPrompt as the prompt type; the
 * string overload also stores comma-separated source property names.
 */
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant;

[AttributeUsage(AttributeTargets.Property)]
public class AiAltTextGeneratorAttribute : AiAssistantAttribute, IAiAltTextGeneratorAttribute
{
    public AiAltTextGeneratorAttribute()
    {
        Prompt = typeof(AltTextPrompt);
    }

    public AiAltTextGeneratorAttribute(string sourcePropertyName)
    {
        Prompt = typeof(AltTextPrompt);
        SourcePropertyName = sourcePropertyName;
    }
}
