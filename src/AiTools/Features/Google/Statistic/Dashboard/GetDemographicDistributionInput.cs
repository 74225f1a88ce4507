/*
 * Distribution query input, which inherits the dimension and metric checks; Limit runs 1–100 and
 * defaults to 6.
 */
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDemographicDistributionInput : DemographicInput
{
    [Range(1, 100)]
    public int Limit { get; set; } = 6;
}
