// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Logging;

/// <summary>
/// A call with only a message, or a message and one Exception, binds to ILogger's own members;
/// calls with other format arguments land here and are formatted by string.Format.
/// </summary>
public static class LoggerExtensions
{
    public static void Trace(this ILogger logger, string format, params object[] args) => logger.Log(Level.Trace, string.Format(format, args), null);
    public static void Debug(this ILogger logger, string format, params object[] args) => logger.Log(Level.Debug, string.Format(format, args), null);
    public static void Information(this ILogger logger, string format, params object[] args) => logger.Log(Level.Information, string.Format(format, args), null);
    public static void Warning(this ILogger logger, string format, params object[] args) => logger.Log(Level.Warning, string.Format(format, args), null);
    public static void Error(this ILogger logger, string format, params object[] args) => logger.Log(Level.Error, string.Format(format, args), null);
    public static void Critical(this ILogger logger, string format, params object[] args) => logger.Log(Level.Critical, string.Format(format, args), null);
}
