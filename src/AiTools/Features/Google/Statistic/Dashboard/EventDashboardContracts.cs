/*
 * Holds the key event contribution result. Items lists the ranked events and, when the ranked
 * events leave key events uncounted, a final "Other" entry.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class KeyEventContributionModel
{
    public int TotalKeyEvents { get; set; }

    public IEnumerable<KeyEventContributionItemModel> Items { get; set; } = [];
}

public class KeyEventContributionItemModel
{
    public string EventName { get; set; } = string.Empty;

    public int KeyEvents { get; set; }

    /// <summary>
    /// The item's share of TotalKeyEvents in percent, rounded to two decimals. It is 0 when the
    /// total is zero.
    /// </summary>
    public decimal Percentage { get; set; }
}
