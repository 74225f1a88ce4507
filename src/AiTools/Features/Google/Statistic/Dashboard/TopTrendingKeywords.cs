/*
 * Result payload listing trending keyword statistics; the list starts empty, never null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TopTrendingKeywords
{
    public IEnumerable<KeywordStatisticModel> Keywords { get; set; } = [];
}
