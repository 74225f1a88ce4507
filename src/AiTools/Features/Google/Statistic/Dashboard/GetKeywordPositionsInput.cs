/*
 * Keyword-position query input: a required site mapping, nullable so that omitting it fails
 * validation, plus a period.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetKeywordPositionsInput
{
    [Required]
    public Guid? SiteMappingId { [return: NotNull] get; set; }

    public PeriodLength Period { get; set; }
}
