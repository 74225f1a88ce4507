// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Logging;

public enum Level
{
    Trace,
    Debug,
    Information,
    Warning,
    Error,
    Critical
}
