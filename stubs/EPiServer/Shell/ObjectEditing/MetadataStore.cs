// Part of the CMS stand-in (EPiServer.*): the edit UI's metadata store, which tells the edit UI how to
// edit each property of a content item. A property's metadata is built as the CMS builds it: the
// editor descriptors registered for its type (and UI hint), the metadata providers among its
// attributes (which find the metadata under "epi:extendedmetadata"), then the metadata extenders
// registered for the content's type.
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using EPiServer.Core;
using EPiServer.Framework.TypeScanner;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Shell.ObjectEditing;

public class MetadataStore(IServiceProvider services, MetadataHandlerRegistry registry, ITypeScannerLookup typeScanner)
{
    public const string ExtendedMetadataKey = "epi:extendedmetadata";

    /// <summary>The metadata of each property the content's class declares.</summary>
    public IEnumerable<ExtendedMetadata> GetProperties(IContentData content)
    {
        var containerType = content.GetOriginalType();
        foreach (var property in PropertyDataCollection.SiteProperties(containerType))
        {
            yield return GetProperty(containerType, property);
        }
    }

    public ExtendedMetadata GetProperty(Type containerType, PropertyInfo property)
    {
        var metadata = new ExtendedMetadata(containerType, property.PropertyType, property.Name);
        var attributes = Attribute.GetCustomAttributes(property, true);
        var uiHint = attributes.OfType<UIHintAttribute>().Select(x => x.UIHint).FirstOrDefault();

        foreach (var descriptor in EditorDescriptors(property.PropertyType, uiHint))
        {
            descriptor.ModifyMetadata(metadata, attributes);
        }

        var attributeContext = new DisplayMetadataProviderContext(
            ModelMetadataIdentity.ForProperty(property, property.PropertyType, containerType),
            ModelAttributes.GetAttributesForProperty(containerType, property));
        attributeContext.DisplayMetadata.AdditionalValues[ExtendedMetadataKey] = metadata;
        foreach (var provider in attributes.OfType<IDisplayMetadataProvider>())
        {
            provider.CreateDisplayMetadata(attributeContext);
        }

        foreach (var extender in registry.GetMetadataExtenders(containerType))
        {
            extender.ModifyMetadata(metadata, attributes);
        }

        return metadata;
    }

    /// <summary>
    /// The descriptors registered for the type without a UI hint, then those for its UI hint; a
    /// PlaceLast registration runs after the others.
    /// </summary>
    private IEnumerable<EditorDescriptor> EditorDescriptors(Type propertyType, string? uiHint)
    {
        return typeScanner.AllTypes
            .Where(t => t.IsClass && !t.IsAbstract && typeof(EditorDescriptor).IsAssignableFrom(t))
            .SelectMany(t => t.GetCustomAttributes<EditorDescriptorRegistrationAttribute>(false).Select(r => (Type: t, Registration: r)))
            .Where(x => x.Registration.TargetType == propertyType
                && (string.IsNullOrEmpty(x.Registration.UIHint) || string.Equals(x.Registration.UIHint, uiHint, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(x => x.Registration.EditorDescriptorBehavior == EditorDescriptorBehavior.PlaceLast)
            .ThenBy(x => string.IsNullOrEmpty(x.Registration.UIHint) ? 0 : 1)
            .Select(x => (EditorDescriptor)ActivatorUtilities.CreateInstance(services, x.Type))
            .ToList();
    }
}
