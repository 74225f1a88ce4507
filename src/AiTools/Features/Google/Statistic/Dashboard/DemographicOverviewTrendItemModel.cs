/*
 * One overview trend point: the overview metrics plus the Shared.DateRange they cover, with Date
 * still present but obsolete.
 */
using EPiServer;
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DemographicOverviewTrendItemModel : DemographicOverviewMetricsModel
{
    public Shared.DateRange DateRange { get; set; }

    /// <summary>
    /// Use DateRange instead.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}
