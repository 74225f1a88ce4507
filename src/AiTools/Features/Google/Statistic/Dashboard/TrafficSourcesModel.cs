/*
 * Traffic-source result with a total session count and per-channel rows; the list starts empty.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TrafficSourcesModel
{
    public int TotalSessions { get; set; }

    public IEnumerable<TrafficSourceItemModel> Sources { get; set; } = [];
}
