/*
 * Holds figures for one first-visit traffic source, with user counts, scrolling and key events as
 * both counts and rates, and average engagement time in seconds.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record FirstUserSourceModel
{
    public string Source { get; set; } = string.Empty;
    public int ActiveUsers { get; set; }
    public int NewUsers { get; set; }
    public int ScrolledUsers { get; set; }
    public decimal ScrollRate { get; set; }
    public int KeyEvents { get; set; }
    public decimal UserKeyEventRate { get; set; }
    public decimal AverageEngagementDurationSeconds { get; set; }
} 
