/*
 * One event name paired with its key-event count, with the name defaulting to empty.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record KeyEventContributionApiItem
{
    public string EventName { get; set; } = String.Empty;
    public int KeyEvents { get; set; }
}
