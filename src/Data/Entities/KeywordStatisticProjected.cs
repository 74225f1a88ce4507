/*
 * Keyword metrics for the current period beside the previous period, with computed differences
 * that stay null when a side is missing.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class KeywordStatisticProjected
{
    public string Keyword { get; set; } = string.Empty;
    public double Impressions { get; set; }
    public double Clicks { get; set; }
    public double? Ctr { get; set; }
    public double? Position { get; set; }
    public double? PreviousImpressions { get; set; }
    public double? PreviousClicks { get; set; }
    public double? PreviousCtr { get; set; }
    public double? PreviousPosition { get; set; }

    /// <summary>
    /// Null when there is no previous value. For example, Impressions 120 and PreviousImpressions
    /// 80 gives 40.
    /// </summary>
    public double? DifferentImpressions => PreviousImpressions != null
        ? Impressions - PreviousImpressions.GetValueOrDefault()
        : null;

    public double? DifferentClicks => PreviousClicks != null
        ? Clicks - PreviousClicks.GetValueOrDefault()
        : null;

    /// <summary>
    /// Both sides must be present because Ctr is itself nullable; a null on either side gives null
    /// and is never treated as zero.
    /// </summary>
    public double? DifferentCtr => Ctr != null && PreviousCtr != null
        ? Ctr.GetValueOrDefault() - PreviousCtr.GetValueOrDefault()
        : null;

    /// <summary>
    /// Example: Position 3 and PreviousPosition 5 gives -2.
    /// </summary>
    public double? DifferentPosition => Position != null && PreviousPosition != null
        ? Position.GetValueOrDefault() - PreviousPosition.GetValueOrDefault()
        : null;
}
