/*
 * Defines the body of the generate endpoint and its response type, which adds nothing to
 * ListResponse of GeneratedKeywordModel.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

#nullable disable
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.GeneratedKeywords;

public class GenerateKeywordsInput
{
    [Required]
    public required string ContentLink { get; init; }

    [Required]
    public required string Language { get; init; }

    /// <summary>
    /// Not nullable, so a body without this field binds to the enum's default value, zero.
    /// </summary>
    public KeywordPlacement KeywordPlacement { get; init; }
}

public class GenerateKeywordsResponse : ListResponse<GeneratedKeywordModel> { }
