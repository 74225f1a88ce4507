/*
 * Clicks, impressions and optional position summed into one StartDate to EndDate period.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class PeriodicStatisticProjected
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int Clicks { get; set; }
    public int Impressions { get; set; }
    public decimal? Position { get; set; }
}
