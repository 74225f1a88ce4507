// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core;
namespace EPiServer.DataAbstraction;

public class PropertyDefinition
{
    public int ID { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? EditCaption { get; set; }
    public string? HelpText { get; set; }
    public int ContentTypeID { get; set; }
    public bool LanguageSpecific { get; set; } = true;
    public int FieldOrder { get; set; }
    public PropertyDefinitionType Type { get; set; } = new();
}

public class PropertyDefinitionType
{
    public string Name { get; set; } = string.Empty;
    public PropertyDataType DataType { get; set; } = PropertyDataType.String;
}
