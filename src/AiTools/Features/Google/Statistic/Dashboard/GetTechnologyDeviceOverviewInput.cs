/*
 * Query input for the device overview endpoint. It adds only a reporting period to the shared
 * dashboard input, and nothing here checks that period.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Services;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetTechnologyDeviceOverviewInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}
