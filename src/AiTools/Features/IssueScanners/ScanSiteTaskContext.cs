/*
 * Bundles the fixed inputs of one site scan run with its shared status object and cancellation
 * token, so scanning steps take a single argument.
 */
using System;
using System.Threading;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal class ScanSiteTaskContext
{
    public ScanSiteTaskContext(Guid siteId, string siteName, ScanSiteStatus scanSiteStatus, SiteProfileCategory category, string mainLanguage, CancellationToken cancellationToken = default)
    {
        CancellationToken = cancellationToken;
        SiteId = siteId;
        SiteName = siteName;
        ScanSiteStatus = scanSiteStatus;
        Category = category;
        MainLanguage = mainLanguage;
        // Each context gets its own log collector, so messages from separate runs are not mixed.
        // The status object, by contrast, is the caller's instance, so changes made through it are
        // visible to the caller.
        Log = new LogCollector();
    }

    public CancellationToken CancellationToken { get; }
    public Guid SiteId { get; }
    public string SiteName { get; }
    public ScanSiteStatus ScanSiteStatus { get; }
    public SiteProfileCategory Category { get; }
    public string MainLanguage { get; }
    public ILogCollector Log { get; }
}
