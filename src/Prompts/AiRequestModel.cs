/*
 * Carries everything a prompt template needs for one AI request: the template, the target culture,
 * user choices such as tone and length, the source text or image, and the property being filled.
 * Everything except the template is init-only, set when the request is built and read by
 * BuildPromptText implementations such as IntroductionPrompt and FaqPrompt.
 */
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.Helpers;
using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class AiRequestModel
{
    /// <summary>
    /// Culture, instruction strings, source data, additional parameters and prompt sections start
    /// non-null so templates can read them unchecked; fields such as Tone and Image start null.
    /// </summary>
    public AiRequestModel(IAiPrompt promptTemplate)
    {
        PromptTemplate = promptTemplate;
        CultureInfo = CultureHelpers.DefaultCultureInfo;
        Instruction = string.Empty;
        InstructionType = string.Empty;
        SourceContentData = string.Empty;
        AdditionalParameters = new AdditionalParameters();
        PromptSections = new PromptSections();
    }

    public IAiPrompt PromptTemplate { get; }

    /// <summary>
    /// Always follows the template: Vision for AltTextPrompt, TextGeneration for the other prompts
    /// here.
    /// </summary>
    public AiServiceType AiServiceType => PromptTemplate.AiServiceType;

    public string OriginalText { get; init; }

    public string ProcessedText { get; init; }

    public CultureInfo CultureInfo { get; init; }

    public string Tone { get; init; }

    public string Format { get; init; }

    public string Length { get; init; }

    /// <summary>
    /// Null means no limit; IntroductionPrompt adds an "under N characters" clause only when this
    /// is set.
    /// </summary>
    public int? MaxLength { get; init; }

    public bool IsCustomPrompt { get; init; }

    public bool IsInteractive { get; init; }

    public string Instruction { get; init; }

    public string InstructionType { get; init; }

    public object SourceContentData { get; init; }

    public ContentReference ContainerContentLink { get; init; }

    /// <summary>
    /// Image URL or Base64 data URL of the image to generate results from.
    /// </summary>
    public string Image { get; init; }

    /// <summary>
    /// Image name of the image to generate results from.
    /// </summary>
    public string ImageName { get; init; }

    public string PropertyName { get; init; }

    public PropertyCombinationType SourcePropertyCombinationType { get; init; }

    public string SourcePropertyName { get; init; }

    public AdditionalParameters AdditionalParameters { get; init; }

    public PromptSections PromptSections { get; init; }
}
