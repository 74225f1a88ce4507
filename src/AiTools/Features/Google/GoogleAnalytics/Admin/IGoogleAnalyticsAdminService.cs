/*
 * Declares Google Analytics admin reads: a mapped property's time zone, accounts, properties,
 * property data streams and key events.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

public interface IGoogleAnalyticsAdminService
{
    /// <summary>
    /// Identifies the property by user id and email as well as by property id, and returns the time
    /// zone as a string.
    /// </summary>
    Task<string> GetMappedPropertyTimeZoneAsync(
        string userId,
        string email,
        string propertyId,
        CancellationToken cancellationToken = default);

    Task<ListGoogleAnalyticsAccountsResponse> ListAccountsAsync(CancellationToken cancellationToken);
    Task<ListGoogleAnalyticsPropertiesResponse> ListPropertiesAsync(ListGoogleAnalyticsPropertiesRequest request, CancellationToken cancellationToken);
    Task<ListGoogleAnalyticsPropertyDataStreamsResponse> ListPropertyDataStreamsAsync(ListGoogleAnalyticsPropertyDataStreamsRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Only this call wraps its results in Result&lt;T&gt;. Like the time zone call, its
    /// cancellation token is optional, while the three list calls require one.
    /// </summary>
    Task<Result<GetGoogleAnalyticsKeyEventsApiResults>> GetKeyEventsAsync(GetGoogleAnalyticsKeyEventsApiRequest request, CancellationToken cancellationToken = default);
}
