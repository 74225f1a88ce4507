/*
 * Attribute that sets FaqPrompt as its prompt and can name source properties. Every constructor
 * chains to the parameterless one, so Prompt is set before the other values. Names given alone
 * default to the And combination.
 */
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant;

public class AiFaqsGeneratorAttribute : AiAssistantAttribute, IAiFaqsGeneratorAttribute
{
    public AiFaqsGeneratorAttribute()
    {
        Prompt = typeof(FaqPrompt);
    }

    public AiFaqsGeneratorAttribute(
        PropertyCombinationType sourcePropertyCombinationType,
        params string[] sourcePropertyNames) : this()
    {
        SourcePropertyCombinationType = sourcePropertyCombinationType;
        SourcePropertyNames = sourcePropertyNames;
    }

    public AiFaqsGeneratorAttribute(params string[] sourcePropertyNames) : this(
        PropertyCombinationType.And,
        sourcePropertyNames)
    {
    }
}
