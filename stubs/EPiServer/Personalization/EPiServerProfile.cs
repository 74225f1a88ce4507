// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Personalization;

/// <summary>The editor's profile (the add-on imports this namespace but calls nothing in it).</summary>
public class EPiServerProfile
{
}
