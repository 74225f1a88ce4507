/*
 * Result of one Search Analytics query: the rows, the aggregation type, the row limit sent, and
 * the first incomplete date and hour, when these are known.
 */
using Google.Apis.SearchConsole.v1.Data;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

public class GetSearchAnalyticsModel
{
    public IList<ApiDataRow> Rows { get; set; } = new List<ApiDataRow>();
    public string ResponseAggregationType { get; set; } = string.Empty;
    public int RowLimit { get; set; }
    public DateTime? IncompleteDate { get; set; }
    public DateTimeOffset? IncompleteHour { get; set; }
}
