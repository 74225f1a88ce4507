/*
 * Shared fields for page-view queries: required property and stream IDs, an optional country
 * filter, and row paging.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageViewsApiRequestBase : GoogleAnalyticsApiRequestBase
{
    [Required]
    public string? PropertyId { [return: NotNull] get; set; }

    [Required]
    public string? DataStreamId { [return: NotNull] get; set; }

    public string? CountryId { get; set; }
    public int Offset { get; set; }
    /// <summary>
    /// When the caller leaves paging unset, Offset 0 and this Limit return the first 10000 rows.
    /// </summary>
    public int Limit { get; set; } = 10000;
}
