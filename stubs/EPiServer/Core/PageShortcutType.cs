// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public enum PageShortcutType
{
    Normal = 0,
}
