// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

/// <summary>The data type of a property definition: its storage type and its type name
/// (e.g. "XhtmlString", "ContentArea").</summary>
public class PropertyDefinitionType
{
    public int ID { get; set; }
    public string Name { get; set; } = string.Empty;
    public PropertyDataType DataType { get; set; }
}
