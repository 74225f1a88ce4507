// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core;

namespace EPiServer.SpecializedProperties;

/// <summary>An HTML property (the add-on imports this namespace but calls nothing in it).</summary>
public class PropertyXhtmlString : PropertyData
{
    public XhtmlString? XhtmlString { get; set; }

    public override object Value { get => XhtmlString!; set => XhtmlString = value as XhtmlString ?? new XhtmlString(value?.ToString() ?? string.Empty); }

    public override Type PropertyValueType => typeof(XhtmlString);

    public override PropertyDataType Type => PropertyDataType.LongString;
}
