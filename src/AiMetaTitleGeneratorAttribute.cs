/*
 * Attribute tied to MetaTitlePrompt through its parameterless constructor, which both other
 * constructors call first. It can also hold source property names; passing only names makes the
 * combination type And.
 */
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant;

public class AiMetaTitleGeneratorAttribute : AiAssistantAttribute, IAiMetaTitleGeneratorAttribute
{
    public AiMetaTitleGeneratorAttribute()
    {
        Prompt = typeof(MetaTitlePrompt);
    }

    public AiMetaTitleGeneratorAttribute(
        PropertyCombinationType sourcePropertyCombinationType,
        params string[] sourcePropertyNames) : this()
    {
        SourcePropertyCombinationType = sourcePropertyCombinationType;
        SourcePropertyNames = sourcePropertyNames;
    }

    public AiMetaTitleGeneratorAttribute(params string[] sourcePropertyNames) : this(
        PropertyCombinationType.And,
        sourcePropertyNames)
    {
    }
}
