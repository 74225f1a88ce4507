// Part of the CMS stand-in (EPiServer.*): names the editor descriptor of one property; the metadata
// store runs it on the property's metadata after the descriptors registered for the property's type.
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;

namespace EPiServer.Shell.ObjectEditing;

[AttributeUsage(AttributeTargets.Property)]
public class EditorDescriptorAttribute : Attribute, IDisplayMetadataProvider
{
    public Type EditorDescriptorType { get; set; }

    public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
    {
        if (context.DisplayMetadata.AdditionalValues.TryGetValue(MetadataStore.ExtendedMetadataKey, out var value) && value is ExtendedMetadata metadata)
        {
            ((EditorDescriptor)Activator.CreateInstance(EditorDescriptorType)!).ModifyMetadata(metadata, context.Attributes.OfType<Attribute>());
        }
    }
}
