// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Personalization;

/// <summary>Visitor groups: the stand-in has none.</summary>
public static class VisitorGroupHelper
{
    public static IEnumerable<string> ListVisitorGroups() => [];
}
