// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.DataAbstraction;

namespace EPiServer.Framework.Localization;

public static class LocalizationServiceExtensions
{
    /// <summary>The display name of a property: its edit caption, else its name.</summary>
    public static string GetContentTypePropertyDisplayName(this LocalizationService localizationService, ContentType contentType, PropertyDefinition propertyDefinition)
        => localizationService.GetString($"/contenttypes/{contentType?.Name}/properties/{propertyDefinition.Name}/caption",
            string.IsNullOrEmpty(propertyDefinition.EditCaption) ? propertyDefinition.Name : propertyDefinition.EditCaption);
}
