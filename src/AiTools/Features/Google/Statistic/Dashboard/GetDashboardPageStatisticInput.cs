/*
 * Request holding a required site mapping id and a period; an omitted period takes the enum's
 * default value.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDashboardPageStatisticInput
{
    [Required]
    public Guid? SiteMappingId { get; set; }
    public PeriodLength Period { get; set; }
}
