// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

[Flags]
public enum PublishedStateCondition
{
    None = 0,
    IgnoreSchedule = 1,
}
