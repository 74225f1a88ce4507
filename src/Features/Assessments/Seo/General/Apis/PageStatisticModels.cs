/*
 * Request and result types for finding a page by content ID and language. The result carries
 * GscPageId, SiteMappingId and Url, and Url defaults to empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

/// <summary>
/// The properties are nullable so they can start unset. [NotNull] tells nullable analysis that
/// reads return non-null, which matches [Required] rejecting null.
/// </summary>
public class GetPageByContentIdInput
{
    /// <summary>
    /// The external GA page content ID for the selected language.
    /// </summary>
    [Required]
    [NotNull] public string? ContentId { get; set; }

    /// <summary>
    /// The page language as selected in the CMS assessment context.
    /// </summary>
    [Required]
    [NotNull] public string? Language { get; set; }
}

public class GetPageByContentIdResult
{
    public Guid GscPageId { get; set; }
    public Guid SiteMappingId { get; set; }
    public string Url { get; set; } = string.Empty;
}

public class GetPageByContentIdResponse : ResultDataResponse<GetPageByContentIdResult>;
