/*
 * Carries one text-suggestion request from the editor to the suggestion service, read from the
 * JSON body. Public init properties come from the client. The two internal, JSON-ignored members
 * are set on the server. GetContentReference turns the string ContentId into a CMS reference and
 * falls back to the empty reference.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using EPiServer.Core;

// Request bodies: members not marked [Required] are optional (as in the other input models).
#nullable disable

namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public record SuggestTextRequest
{
    private ContentReference _contentReference = null!;

    public string Text { get; init; }
    public string ContentId { get; init; } = string.Empty;
    public string PropertyName { get; init; } = string.Empty;
    public PropertyCombinationType SourcePropertyCombinationType { get; init; }
    public string SourcePropertyName { get; set; }
    public string SourcePropertyLanguage { get; init; }
    public bool IsHtml { get; init; }
    public string Language { get; init; }

    [Required]
    public string Instruction
    {
        get => field!;
        init => field = value;
    }

    [Required]
    public string InstructionType
    {
        get => field!;
        init => field = value;
    }

    public string Length { get; init; }
    public string Format { get; init; }
    public string Tone { get; init; }
    public int? MaxLength { get; init; }
    public Dictionary<string, object> AdditionalData { get; init; }
    public bool UsePropertyConfiguration { get; init; }

    /// <summary>
    /// Ignored by the JSON serializer, so a request body cannot fill it; only server code sets it.
    /// </summary>
    [JsonIgnore] 
    internal string ProcessedText { get; set; } = string.Empty;
    
    [JsonIgnore] 
    internal bool IsInteractive { get; set; }

    internal ContentReference GetContentReference()
    {
        // TryParse also stores its result in the field. An unparsable or empty ContentId, such as
        // "abc", yields EmptyReference rather than null.
        return ContentReference.TryParse(ContentId, out _contentReference)
            ? _contentReference
            : ContentReference.EmptyReference;
    }
}
