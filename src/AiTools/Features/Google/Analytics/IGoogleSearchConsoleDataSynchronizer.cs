/*
 * Declares one synchronization call for a site mapping, an application and a site name, returning
 * a string. Its cancellation token has no default and must be passed.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Analytics;

public interface IGoogleSearchConsoleDataSynchronizer
{
    Task<string> SyncAsync(
        SiteMapping siteMapping,
        UnifiedApplication application,
        string siteName,
        CancellationToken cancellationToken);
}
