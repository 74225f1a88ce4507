// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core;
namespace EPiServer.SpecializedProperties;

public class PropertyXhtmlString : PropertyData
{
    public PropertyXhtmlString() => Type = PropertyDataType.LongString;
}
