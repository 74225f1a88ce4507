/*
 * Returns the country list as a ListResponse of GoogleCountryModel items, adding no members.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public class ListGoogleAnalyticsPropertyCountriesResponse : ListResponse<GoogleCountryModel>
{
}
