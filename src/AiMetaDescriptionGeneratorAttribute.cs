/*
 * Attribute whose prompt is always MetaDescriptionPrompt, set by the parameterless constructor
 * that the other constructors chain to. It optionally carries source property names and a
 * combination type, which is And when only names are passed.
 */
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant;

public class AiMetaDescriptionGeneratorAttribute : AiAssistantAttribute, IAiMetaDescriptionGeneratorAttribute
{
    public AiMetaDescriptionGeneratorAttribute()
    {
        Prompt = typeof(MetaDescriptionPrompt);
    }

    public AiMetaDescriptionGeneratorAttribute(
        PropertyCombinationType sourcePropertyCombinationType,
        params string[] sourcePropertyNames) : this()
    {
        SourcePropertyCombinationType = sourcePropertyCombinationType;
        SourcePropertyNames = sourcePropertyNames;
    }

    public AiMetaDescriptionGeneratorAttribute(params string[] sourcePropertyNames) : this(
        PropertyCombinationType.And,
        sourcePropertyNames)
    {
    }
}
