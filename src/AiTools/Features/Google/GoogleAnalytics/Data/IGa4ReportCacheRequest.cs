/*
 * Read-only end dates and search text of a cacheable GA4 report request.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public interface IGa4ReportCacheRequest
{
    public IEnumerable<string> CacheEndDates { get; }
    public string CacheSearchText { get; }
}
