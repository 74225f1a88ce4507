/*
 * Distribution response that wraps a DemographicDistributionModel as its result data.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDemographicDistributionResponse : GoogleAnalyticsResultDataResponse<DemographicDistributionModel>
{
}
