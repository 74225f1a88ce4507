/*
 * Full record of one site's mapping, with one group of fields per link. The Gsc fields are
 * followed by Ga fields for account, property, data stream and country, then GoogleAds fields for
 * customer and login customer. Each group carries its own CmsUserId and email, so each link can be
 * set or left null on its own.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public record SiteMappingModel
{
    public Guid? Id { get; set; }
    public Guid SiteDefinitionId { get; set; }
    public string? GscCmsUserId { get; set; }
    public string? GscUrl { get; set; }
    public string? GscEmail { get; set; }
    public string? GaCmsUserId { get; set; }
    public string? GaEmail { get; set; }
    public string? GaUrl { get; set; }
    public string? GaAccountId { get; set; }
    public string? GaAccountDisplayName { get; set; }
    public string? GaPropertyDisplayName { get; set; }
    public string? GaPropertyId { get; set; }
    public string? GaDataStreamId { get; set; }
    public string? GaDataStreamDisplayName { get; set; }
    public string? GaCountryId { get; set; }
    public string? GaCountry { get; set; }

    public string? GoogleAdsCmsUserId { get; set; }
    public string? GoogleAdsEmail { get; set; }
    public string? GoogleAdsCustomerId { get; set; }
    public string? GoogleAdsCustomerName { get; set; }
    public bool? GoogleAdsCustomerIsManager { get; set; }
    public string? GoogleAdsLoginCustomerId { get; set; }
    public string? GoogleAdsLoginCustomerName { get; set; }
    public string? GoogleAdsCurrencyCode { get; set; }

    /// <summary>
    /// These two default to empty rather than null, unlike the link fields above.
    /// </summary>
    public string SiteName { get; set; } = string.Empty;
    public string SiteUrl { get; set; } = string.Empty;
}
