/*
 * Declares one parameterless asynchronous call returning the dashboard response.
 */
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Dashboard;

public interface IDashboardService
{
    Task<GetDashboardResponse> GetDashboardAsync();
}
