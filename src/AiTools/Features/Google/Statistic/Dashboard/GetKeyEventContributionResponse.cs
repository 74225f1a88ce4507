/*
 * Wraps KeyEventContributionModel in the shared result-data response base, with no members of its
 * own.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetKeyEventContributionResponse : GoogleAnalyticsResultDataResponse<KeyEventContributionModel>
{
}
