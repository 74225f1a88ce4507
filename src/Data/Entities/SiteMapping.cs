/*
 * Connects a CMS site definition to its Google Search Console, Google Analytics and Google Ads
 * accounts. Each service has its own CMS user id, account email and identifiers.
 * SiteMappingValidationExtension decides which of these fields must be filled for a service to
 * count as configured.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class SiteMapping : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsSiteMapping";

    public Guid SiteDefinitionId { get; set; }
    /// <summary>
    /// Search Console fields; the CMS user id is required only when the OAuth check is requested.
    /// </summary>
    public string GscCmsUserId { get; set; }
    public string GscUrl { get; set; }
    public string GscEmail { get; set; }
    public string GaCmsUserId { get; set; }
    public string GaEmail { get; set; }
    public string GaUrl { get; set; }
    public string GaAccountId { get; set; }
    public string GaAccountDisplayName { get; set; }
    public string GaPropertyDisplayName { get; set; }
    public string GaPropertyId { get; set; }
    public string GaDataStreamId { get; set; }
    public string GaDataStreamDisplayName { get; set; }
    public string GaCountryId { get; set; }
    public string GaCountry { get; set; }
    /// <summary>
    /// Google Ads fields; the manager flag is nullable, unlike the text fields, which are plain
    /// strings.
    /// </summary>
    public string GoogleAdsCustomerId { get; set; }
    public string GoogleAdsCustomerName { get; set; }
    public bool? GoogleAdsCustomerIsManager { get; set; }
    public string GoogleAdsLoginCustomerId { get; set; }
    public string GoogleAdsLoginCustomerName { get; set; }
    public string GoogleAdsCmsUserId { get; set; }
    public string GoogleAdsEmail { get; set; }
    public string GoogleAdsCurrencyCode { get; set; }
    /// <summary>
    /// Time of the last sync with its offset; it is null until set.
    /// </summary>
    public DateTimeOffset? LastSynced { get; set; }
}
