/*
 * Presets MetaTitlePrompt as a property's prompt type; the string overload also records
 * comma-separated source property names.
 */
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant;

public class AiMetaTitleGeneratorAttribute : AiAssistantAttribute
{
    public AiMetaTitleGeneratorAttribute()
    {
        Prompt = typeof(MetaTitlePrompt);
    }

    public AiMetaTitleGeneratorAttribute(string sourcePropertyName)
    {
        Prompt = typeof(MetaTitlePrompt);
        SourcePropertyName = sourcePropertyName;
    }
}
