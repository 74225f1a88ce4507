/*
 * Holds the trending page list, which is empty by default rather than null.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TopTrendingPages
{
    public IEnumerable<PageStatisticListItemModel> Pages { get; set; } = [];
}
