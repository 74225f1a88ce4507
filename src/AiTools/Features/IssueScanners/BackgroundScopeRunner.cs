/*
 * Runs work in the background in its own DI scope, so it can outlive the request that started it.
 * The scope is disposed when the work ends; a failure goes to onError instead of being thrown.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal static class BackgroundScopeRunner
{
    public static Task Start(IServiceScopeFactory serviceScopeFactory, Func<IServiceProvider, Task> work, Action<Exception>? onError = null)
    {
        return Task.Run(async () =>
        {
            await using AsyncServiceScope scope = serviceScopeFactory.CreateAsyncScope();
            try
            {
                await work(scope.ServiceProvider);
            }
            catch (Exception exception)
            {
                onError?.Invoke(exception);
            }
        });
    }
}
