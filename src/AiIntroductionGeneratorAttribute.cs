/*
 * Attribute pairing IntroductionPrompt with a maximum length and optional source property names.
 * Every constructor chains to the parameterless one, which sets the prompt and the 500-character
 * default, so later assignments overwrite that default.
 */
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant;

public class AiIntroductionGeneratorAttribute : AiAssistantAttribute
{
    private const int _defaultMaxLength = 500;

    public AiIntroductionGeneratorAttribute()
    {
        Prompt = typeof(IntroductionPrompt);
        MaxLength = _defaultMaxLength;
    }

    public AiIntroductionGeneratorAttribute(
        int maxLength,
        PropertyCombinationType sourcePropertyCombinationType,
        params string[] sourcePropertyNames) : this()
    {
        MaxLength = maxLength;
        SourcePropertyCombinationType = sourcePropertyCombinationType;
        SourcePropertyNames = sourcePropertyNames;
    }

    /// <summary>
    /// A lone int argument selects this overload with an empty name array, so new(200) gives
    /// MaxLength 200 with no source names.
    /// </summary>
    public AiIntroductionGeneratorAttribute(int maxLength, params string[] sourcePropertyNames) : this(
        maxLength,
        PropertyCombinationType.And,
        sourcePropertyNames)
    {
    }

    public AiIntroductionGeneratorAttribute(params string[] sourcePropertyNames) : this(
        _defaultMaxLength,
        PropertyCombinationType.And,
        sourcePropertyNames)
    {
    }
}
