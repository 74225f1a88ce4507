/*
 * First-visit source result, where Sources defaults to an empty array and enumerates as empty when
 * never assigned.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetFirstUserSourcesApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<FirstUserSourceModel> Sources { get; set; } = Array.Empty<FirstUserSourceModel>();
}
