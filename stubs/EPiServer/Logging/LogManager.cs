// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace EPiServer.Logging;

/// <summary>Loggers that write to the console (level from the setting EPiServer:Logging:MinimumLevel, Information by default).</summary>
public static class LogManager
{
    public static Level MinimumLevel { get; set; } = Level.Information;

    public static ILogger GetLogger(Type type) => new ConsoleLogger(type.FullName ?? type.Name);

    public static ILogger GetLogger(string name) => new ConsoleLogger(name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ILogger GetLogger() => GetLogger(new StackFrame(1, false).GetMethod()?.DeclaringType ?? typeof(LogManager));
}
