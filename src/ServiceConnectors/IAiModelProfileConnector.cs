/*
 * Prepares, refreshes or replaces a model profile; refresh and update each return a bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public interface IAiModelProfileConnector
{
    Task PrepareModelProfileAsync(CancellationToken cancellationToken);

    Task<bool> RefreshModelProfileAsync(CancellationToken cancellationToken);

    bool UpdateModelProfile(AiModelProfile profile);
}
