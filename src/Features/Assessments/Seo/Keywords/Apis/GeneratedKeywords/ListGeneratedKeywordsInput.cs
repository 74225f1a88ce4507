/*
 * Defines the query parameters of the list endpoint and its response type, a ListResponse of
 * GeneratedKeywordModel with nothing added.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

#nullable disable
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.GeneratedKeywords;

public record ListGeneratedKeywordsInput
{
    [Required]
    public required string ContentLink { get; init; }

    [Required]
    public required string Language { get; init; }

    /// <summary>
    /// Nullable, so a request may leave the placement out, and it then binds as null.
    /// </summary>
    public KeywordPlacement? KeywordPlacement { get; init; }
}

public class ListGeneratedKeywordsResponse : ListResponse<GeneratedKeywordModel>
{
}
