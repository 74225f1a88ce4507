/*
 * Serves the dashboard counts on HTTP GET by asking IDashboardService for them and turning its
 * response into an action result.
 */
using System.Threading.Tasks;

using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;

using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Dashboard {
    public class DashboardController : AiToolsApiControllerBase {
        private IDashboardService _service;

        public DashboardController(IDashboardService service) {
            _service = service;
        }

        [HttpGet]
        public async Task<ActionResult<GetDashboardResponse>> Get() {
            // GetDashboardAsync returns a GetDashboardResponse, which is held here through its
            // base type ResultDataResponse<DashboardModel>.
            ResultDataResponse<DashboardModel> response = await _service.GetDashboardAsync();
            return response.ToActionResult(this);
        }
    }
}
