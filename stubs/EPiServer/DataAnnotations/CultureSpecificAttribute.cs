// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class CultureSpecificAttribute : Attribute
{
    public CultureSpecificAttribute(bool isCultureSpecific = true) => IsCultureSpecific = isCultureSpecific;

    public bool IsCultureSpecific { get; }
}
