/*
 * Query input for trending keywords: a site mapping, a period, a metric type and a trend
 * direction.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetTrendingKeywordsInput
{
    /// <summary>
    /// The property is nullable so that an omitted value fails Required validation, and NotNull
    /// tells callers it is set after validation.
    /// </summary>
    [Required]
    public Guid? SiteMappingId { [return: NotNull] get; set; }

    public PeriodLength Period { get; set; }

    [Required]
    public MetricType? MetricType { [return: NotNull] get; set; }

    [Required]
    public TrendDirection? TrendDirection { [return: NotNull] get; set; }
}
