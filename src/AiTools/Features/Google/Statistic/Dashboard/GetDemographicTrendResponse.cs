/*
 * Trend response that wraps a DemographicTrendModel as its result data.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDemographicTrendResponse : GoogleAnalyticsResultDataResponse<DemographicTrendModel>
{
}
