/*
 * Request for trending pages: site mapping, metric and direction are nullable but Required, so
 * missing values fail validation instead of defaulting, while the period falls back to the enum
 * default.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetTopTrendingPagesInput
{
    [Required]
    public Guid? SiteMappingId { get; set; }
    public PeriodLength Period { get; set; }
    [Required]
    public MetricType? MetricType { get; set; }
    [Required]
    public TrendDirection? TrendDirection { get; set; }
}
