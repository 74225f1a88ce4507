/*
 * One row of first-user-source statistics: the source name, counts of active, new and scrolling
 * users, key events, two rates, and average engagement time in seconds.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class FirstUserSourceListItemModel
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
