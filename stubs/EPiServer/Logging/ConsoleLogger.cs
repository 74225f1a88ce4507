// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Logging;

public class ConsoleLogger(string name) : ILogger
{
    private static readonly object Gate = new();

    public bool IsEnabled(Level level) => level >= LogManager.MinimumLevel;

    public void Log(Level level, string message, Exception? exception)
    {
        if (!IsEnabled(level)) return;
        lock (Gate)
        {
            Console.Error.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {level.ToString().ToUpperInvariant()} {name}: {message}");
            if (exception != null) Console.Error.WriteLine(exception);
        }
    }
}
