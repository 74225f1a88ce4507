/*
 * Shapes the distribution result as a session total plus items that pair each landing page with
 * its session count and percentage share, wrapped in the generic result response.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using System.Collections.Generic;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class LandingPageDistributionItemModel
{
    public string LandingPage { get; set; } = string.Empty;
    public int Sessions { get; set; }
    /// <summary>
    /// Decimal, so fractional shares are kept rather than truncated.
    /// </summary>
    public decimal Percentage { get; set; }
}
public class LandingPageDistributionModel
{
    public int TotalSessions { get; set; }
    public IEnumerable<LandingPageDistributionItemModel> Items { get; set; } = Array.Empty<LandingPageDistributionItemModel>();
}
public class GetLandingPageDistributionResponse : GoogleAnalyticsResultDataResponse<LandingPageDistributionModel>
{
}
