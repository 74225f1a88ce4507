// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Logging;

public static class LoggerExtensions
{
    public static void Warning(this ILogger logger, string format, params object[] args) => logger.Log(Level.Warning, string.Format(format, args), null);
}
