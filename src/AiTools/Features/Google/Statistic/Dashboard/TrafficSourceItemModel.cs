/*
 * One channel row with the channel name, its session count and a percentage figure.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TrafficSourceItemModel
{
    public string Channel { get; set; } = string.Empty;

    public int Sessions { get; set; }

    public decimal Percentage { get; set; }
}
