/*
 * Result payload for first-user sources, holding one row per source; the list starts empty, never
 * null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class FirstUserSourcesModel
{
    public IEnumerable<FirstUserSourceListItemModel> Sources { get; set; } = [];
}
