// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Logging;

public interface ILogger
{
    bool IsEnabled(Level level);

    void Log(Level level, string message, Exception? exception);

    void Log(Level level, string message) => Log(level, message, null);
}
