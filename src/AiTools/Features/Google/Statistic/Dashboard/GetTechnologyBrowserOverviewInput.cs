/*
 * Query input for the browser overview endpoint. Like the device overview input, it extends the
 * shared dashboard input only with a reporting period.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Services;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetTechnologyBrowserOverviewInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}
