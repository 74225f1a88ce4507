// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Logging;

public static class LoggerExtensions
{
    public static void Error(this ILogger logger, string message) => logger.Log(Level.Error, message, null);
    public static void Error(this ILogger logger, string message, Exception? exception) => logger.Log(Level.Error, message, exception);
    public static void Error(this ILogger logger, string format, params object?[] args) => logger.Log(Level.Error, Format(format, args), args.OfType<Exception>().FirstOrDefault());
    public static void Warning(this ILogger logger, string message) => logger.Log(Level.Warning, message, null);
    public static void Warning(this ILogger logger, string message, Exception? exception) => logger.Log(Level.Warning, message, exception);
    public static void Warning(this ILogger logger, string format, params object?[] args) => logger.Log(Level.Warning, Format(format, args), null);
    public static void Information(this ILogger logger, string message) => logger.Log(Level.Information, message, null);
    public static void Information(this ILogger logger, string format, params object?[] args) => logger.Log(Level.Information, Format(format, args), null);
    public static void Debug(this ILogger logger, string message) => logger.Log(Level.Debug, message, null);
    public static void Debug(this ILogger logger, string message, Exception? exception) => logger.Log(Level.Debug, message, exception);
    public static void Critical(this ILogger logger, string message) => logger.Log(Level.Critical, message, null);
    public static void Critical(this ILogger logger, string message, Exception? exception) => logger.Log(Level.Critical, message, exception);

    private static string Format(string format, object?[] args)
    {
        try { return string.Format(format, args); }
        catch (FormatException) { return format + " " + string.Join(", ", args); }
    }
}
