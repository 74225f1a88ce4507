/*
 * Query input for the overview: the shared dashboard input plus a period length.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class GetLandingPageOverviewInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// If the query leaves Period out, it takes the enum's zero value.
    /// </summary>
    public PeriodLength Period { get; set; }
}
