// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Logging;

/// <summary>A logger. The level methods are members (not only extensions): some callers reach an
/// inherited logger without importing this namespace.</summary>
public interface ILogger
{
    void Log(Level level, string message, Exception? exception);

    void Log(Level level, string message) => Log(level, message, null);

    void Debug(string message, Exception? exception = null) => Log(Level.Debug, message, exception);
    void Information(string message, Exception? exception = null) => Log(Level.Information, message, exception);
    void Warning(string message, Exception? exception = null) => Log(Level.Warning, message, exception);
    void Error(string message, Exception? exception = null) => Log(Level.Error, message, exception);
    void Critical(string message, Exception? exception = null) => Log(Level.Critical, message, exception);
}
