/*
 * Result-data response type that wraps a DashboardModel for the dashboard endpoint.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Dashboard {
    public class GetDashboardResponse : ResultDataResponse<DashboardModel> { }
}
