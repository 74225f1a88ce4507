// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.ServiceLocation;

/// <summary>Static access to the host's services (set by the stand-in at start).</summary>
public static class ServiceLocator
{
    private static readonly AsyncLocal<IServiceProvider?> AmbientScope = new();
    private static IServiceLocator? _current;

    public static IServiceLocator Current => _current ?? throw new InvalidOperationException("The service locator is not set: call UseCmsStandIn at start.");

    public static void SetServiceProvider(IServiceProvider provider) => _current = new ServiceProviderLocator(provider);

    public static IServiceLocator? TryGetCurrent() => _current;

    /// <summary>The service scope of work outside a request (a scheduled job), until disposed.</summary>
    public static IDisposable UseScope(IServiceProvider scopedProvider)
    {
        var previous = AmbientScope.Value;
        AmbientScope.Value = scopedProvider;
        return new ScopeRestore(() => AmbientScope.Value = previous);
    }

    internal static IServiceProvider? Scope => AmbientScope.Value;

    private sealed class ScopeRestore(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }
}
