// Part of the CMS stand-in (EPiServer.*): registers a custom property type (e.g. a PropertyList<T>).
namespace EPiServer.PlugIn;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class PropertyDefinitionTypePlugInAttribute : Attribute
{
    /// <summary>Identity of the property type.</summary>
    public string GUID { get; set; }
}
