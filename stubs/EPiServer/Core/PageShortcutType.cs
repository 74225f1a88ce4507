// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public enum PageShortcutType
{
    Normal = 0,
    Shortcut = 1,
    External = 2,
    Inactive = 3,
    FetchData = 4,
}
