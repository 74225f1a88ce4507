/*
 * Returns an async-disposable handle, and the lock stays held until the caller disposes it, for
 * example with await using.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal interface IIssueScanLock
{
    /// <summary>
    /// Acquires the shared issue scan lock for the current environment.
    /// </summary>
    Task<IAsyncDisposable> AcquireAsync(CancellationToken cancellationToken);
}
