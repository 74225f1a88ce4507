/*
 * Response wrapping a DashboardPageStatisticModel in the shared result-data envelope.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDashboardPageStatisticResponse : ResultDataResponse<DashboardPageStatisticModel>;
