/*
 * Property model whose string fields start as empty strings rather than null.
 */
using Google.Analytics.Admin.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

public record GoogleAnalyticsPropertyModel
{
    public GoogleAnalyticsPropertyModel()
    {
        Property = string.Empty;
        DisplayName = string.Empty;
        TimeZone = string.Empty;
        CurrencyCode = string.Empty;
    }

    public string Property { get; set; }
    /// <summary>
    /// Every "properties/" substring is removed, so "properties/123" gives "123"; a null or empty
    /// Property gives an empty string.
    /// </summary>
    public string PropertyId => string.IsNullOrEmpty(Property) ? string.Empty : Property.Replace("properties/", "");
    public string DisplayName { get; set; }
    public string TimeZone { get; set; }
    public string CurrencyCode { get; set; }
    public PropertyType PropertyType { get; set; }
}
