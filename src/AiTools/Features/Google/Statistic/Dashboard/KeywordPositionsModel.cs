/*
 * Keyword-position result with two parts. The first gives the current keyword counts for the top
 * 3, 10, 50 and 100 position bands. The second is a graph of the same band counts for each date
 * range. Both start non-null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class KeywordPositionsModel
{
    public TopKeywordsModel TopKeywords { get; set; } = new();
    public IEnumerable<PositionTopsGraphRange> PositionGraph { get; set; } = [];

    public class TopKeywordsModel
    {
        /// <summary>
        /// Each current band count is an IntegerNumberModel rather than the bare int used in the
        /// graph rows.
        /// </summary>
        public IntegerNumberModel Top3 { get; set; } = new();
        public IntegerNumberModel Top10 { get; set; } = new();
        public IntegerNumberModel Top50 { get; set; } = new();
        public IntegerNumberModel Top100 { get; set; } = new();
    }

    /// <summary>
    /// One point on the position graph, giving the band counts for the span from From to To.
    /// </summary>
    public class PositionTopsGraphRange
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public int Top3 { get; set; }
        public int Top10 { get; set; }
        public int Top50 { get; set; }
        public int Top100 { get; set; }
    }
}
