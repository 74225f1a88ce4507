/*
 * Response for the overview endpoint, whose result data is a LandingPageOverviewModel.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class GetLandingPageOverviewResponse : GoogleAnalyticsResultDataResponse<LandingPageOverviewModel>
{
}
