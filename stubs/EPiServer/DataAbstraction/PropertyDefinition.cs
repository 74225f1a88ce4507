// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAbstraction;

public class PropertyDefinition
{
    public int ID { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? EditCaption { get; set; }
    public int ContentTypeID { get; set; }
    public bool LanguageSpecific { get; set; }
    public PropertyDefinitionType Type { get; set; } = new();
}
