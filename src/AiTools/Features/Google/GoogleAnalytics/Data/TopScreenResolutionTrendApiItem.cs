/*
 * One session count per period; any use of Date raises an obsolete warning that points to
 * DateRange.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TopScreenResolutionTrendApiItem
{
	public DateRange DateRange { get; set; }

	[Obsolete("Use DateRange instead.")]
	public DateTime Date { get; set; }

	public int Sessions { get; set; }
}
