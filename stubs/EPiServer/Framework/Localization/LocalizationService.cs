// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.DataAbstraction;
namespace EPiServer.Framework.Localization;

/// <summary>Translated texts by key.</summary>
public abstract class LocalizationService
{
    public abstract string GetString(string resourceKey, string fallback);

    public string GetString(string resourceKey) => GetString(resourceKey, string.Empty);

    /// <summary>The property's caption for editors: its edit caption, else its name.</summary>
    public string GetContentTypePropertyDisplayName(ContentType contentType, PropertyDefinition propertyDefinition)
        => GetString($"/contenttypes/{contentType.Name}/properties/{propertyDefinition.Name}/caption",
            string.IsNullOrEmpty(propertyDefinition.EditCaption) ? propertyDefinition.Name : propertyDefinition.EditCaption!);
}
