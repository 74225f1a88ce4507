/*
 * Body of the text-suggestion endpoints: source text or instruction, target content and property,
 * source property and its language, output language, style options, an optional length cap and
 * extra data.
 */
using Newtonsoft.Json;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public record SuggestTextRequest
{
    public string Text { get; init; }
    public string ContentId { get; init; }
    public string PropertyName { get; init; }
    /// <summary>
    /// Unlike the other members, this one stays settable after the request is created.
    /// </summary>
    public string SourcePropertyName { get; set; }
    public string SourcePropertyLanguage { get; init; }
    public bool IsHtml { get; init; }
    public string Language { get; init; }
    public string Instruction { get; init; }
    public string Length { get; init; }
    public string Format { get; init; }
    public string Tone { get; init; }
    public int? MaxLength { get; init; }

    /// <summary>
    /// Newtonsoft.Json skips this member; it starts as an empty string, not null.
    /// </summary>
    [JsonIgnore]
    public string ProcessedText { get; set; } = string.Empty;

    public Dictionary<string, object> AdditionalData { get; init; }
}
