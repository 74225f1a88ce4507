/*
 * Carries everything a prompt needs once it is built: request options, the text being edited,
 * image data, source property details, and the ordered prompt sections that PromptRenderer turns
 * into text.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.Helpers;
using EPiServer.Core;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class PromptContext {
    /// <summary>
    /// JsonIgnore keeps the user identifier out of serialized contexts, and the internal modifier
    /// limits which code can set it.
    /// </summary>
    [JsonIgnore]
    internal string UserEmailOrUsername { get; set; } = default!;

    // - Generic/common properties
    public string? OriginalText { get; set; }
    public string? Tone { get; set; }
    public string? Format { get; set; }
    public string? Length { get; set; }
    public int? MaxLength { get; set; }
    public bool IsCustomPrompt { get; set; }
    public bool IsInteractive { get; set; }
    /// <summary>
    /// Defaults to CultureHelpers.DefaultCultureInfo; PromptContextBuilder overwrites it with the
    /// request culture.
    /// </summary>
    public CultureInfo CultureInfo { get; set; } = CultureHelpers.DefaultCultureInfo;
    public AiServiceType AiServiceType { get; set; }
    
    // - Text-Generator specific properties
    public string Text { get; set; } = string.Empty;
    public string InstructionType { get; set; } = string.Empty;
    public string Instruction { get; set; } = string.Empty;
    public string? Content { get; set; }
    /// <summary>
    /// Starts as an empty collection; PromptContextBuilder replaces it with the request sections
    /// plus the Instructions section.
    /// </summary>
    public PromptSections PromptSections { get; set; } = [];

    // - Image-Generator specific properties
    public string? Image { get; set; }
    public string? ImageName { get; set; }
    
    // - Additional context properties
    public object? SourceContentData { get; set; }
    public ContentReference? ContainerContentLink { get; set; }
    public string? PropertyName { get; set; }
    public PropertyCombinationType SourcePropertyCombinationType { get; set; }
    public string? SourcePropertyName { get; set; }
}
