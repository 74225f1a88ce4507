/*
 * Holds the property, data stream, optional country and site mapping that every report request
 * shares, plus the cache hooks that derived requests override.
 */
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetGoogleAnalyticsPropertyApiRequest : GoogleAnalyticsApiRequestBase, IGa4ReportCacheRequest
{
    /// <summary>
    /// By default a request gives no end dates and no search text.
    /// </summary>
    public virtual IEnumerable<string> CacheEndDates => [];
    public virtual string? CacheSearchText => null;

    public Guid SiteMappingId { get; set; }

    [Required]
    public string PropertyId { get; set; } = null!;

    [Required]
    public string DataStreamId { get; set; } = null!;

    public string? CountryId { get; set; }
}
