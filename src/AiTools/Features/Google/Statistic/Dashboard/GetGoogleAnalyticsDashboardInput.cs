/*
 * Carries only a site mapping id, which validation demands even though the property is nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetGoogleAnalyticsDashboardInput
{
    [Required]
    public Guid? SiteMappingId { get; set; }
}
