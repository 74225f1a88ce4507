/*
 * Query input for the top screen resolution endpoint, extending the shared dashboard input with
 * only a reporting period.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Services;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetTopScreenResolutionInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}
