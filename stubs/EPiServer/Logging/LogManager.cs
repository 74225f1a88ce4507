// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Logging;

/// <summary>Loggers that write to the host's logging (the console when no host is set up).</summary>
public static class LogManager
{
    private static Microsoft.Extensions.Logging.ILoggerFactory _factory =
        Microsoft.Extensions.Logging.LoggerFactory.Create(_ => { });

    public static void SetLoggerFactory(Microsoft.Extensions.Logging.ILoggerFactory factory) => _factory = factory;

    public static ILogger GetLogger(Type type) => new ExtensionsLogger(() => _factory.CreateLogger(type.FullName ?? type.Name));

    public static ILogger GetLogger([System.Runtime.CompilerServices.CallerFilePath] string caller = "")
        => new ExtensionsLogger(() => _factory.CreateLogger(Path.GetFileNameWithoutExtension(caller)));

    private sealed class ExtensionsLogger(Func<Microsoft.Extensions.Logging.ILogger> create) : ILogger
    {
        private Microsoft.Extensions.Logging.ILogger Inner => create();

        public bool IsEnabled(Level level) => Inner.IsEnabled(Map(level));

        public void Log(Level level, string message, Exception? exception)
            => Microsoft.Extensions.Logging.LoggerExtensions.Log(Inner, Map(level), exception, "{Message}", message);

        private static Microsoft.Extensions.Logging.LogLevel Map(Level level) => (Microsoft.Extensions.Logging.LogLevel)(int)level;
    }
}
