// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAbstraction;

public enum ScheduledIntervalType
{
    None = 0,
    Hours = 3,
    Days = 4,
}
