/*
 * One date's clicks, impressions and optional position, forming one point of a time series.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class StatisticProjected
{
    public DateTime Date { get; set; }
    public int Clicks { get; set; }
    public int Impressions { get; set; }
    public decimal? Position { get; set; }
}
