/*
 * Response for the trend endpoint, whose result data is a LandingPageTrendModel.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class GetLandingPageTrendResponse : GoogleAnalyticsResultDataResponse<LandingPageTrendModel>
{
}
