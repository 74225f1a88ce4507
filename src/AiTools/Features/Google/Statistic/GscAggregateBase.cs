/*
 * Search Console figures for one item across the current and previous period, with their
 * differences. The Filtered totals and HasCurrentData are JsonIgnore, so they serve server-side
 * calculations and never appear in serialized output.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public abstract class GscAggregateBase
{
    [JsonIgnore]
    public int FilteredClicksTotal { get; set; }

    [JsonIgnore]
    public int FilteredImpressionsTotal { get; set; }

    [JsonIgnore]
    public int FilteredPreviousClicksTotal { get; set; }

    [JsonIgnore]
    public int FilteredPreviousImpressionsTotal { get; set; }

    [JsonIgnore]
    public bool HasCurrentData { get; set; }

    public int ClicksTotal { get; set; }

    public int ImpressionsTotal { get; set; }

    public decimal? CtrTotal { get; set; }

    public decimal? PositionTotal { get; set; }

    public int PreviousClicks { get; set; }

    public int PreviousImpressions { get; set; }

    public decimal? PreviousCtr { get; set; }

    public decimal? PreviousPosition { get; set; }

    /// <summary>
    /// The differences are stored values, not computed here, so whoever fills them decides the
    /// sign.
    /// </summary>
    public int ClicksDifference { get; set; }

    public int ImpressionsDifference { get; set; }

    public decimal? CtrDifference { get; set; }

    public decimal? PositionDifference { get; set; }
}
