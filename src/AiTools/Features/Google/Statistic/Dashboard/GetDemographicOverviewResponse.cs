/*
 * Overview response that wraps a DemographicOverviewModel as its result data.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDemographicOverviewResponse : GoogleAnalyticsResultDataResponse<DemographicOverviewModel>
{
}
