/*
 * Property attribute holding AI generation settings: prompt type, tone, format, length limits,
 * source properties, combination type and language. When ASP.NET Core builds display metadata for
 * the property, the attribute hands those settings to the editor's extended metadata.
 */
using EPiServer.Shell.ObjectEditing;
using Dorvatix.CMS.AiAssistant.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;

namespace Dorvatix.CMS.AiAssistant;

[AttributeUsage(AttributeTargets.Property)]
public class AiAssistantAttribute : Attribute, IAiAssistantAttribute, IDisplayMetadataProvider, IMetadataDetailsProvider
{
    public Type Prompt { get; set; }
    public string Tone { get; set; }
    public string Format { get; set; }
    public string Length { get; set; }
    public int MaxLength { get; set; }
    public string Text { get; set; }
    /// <summary>
    /// The source names as one comma-separated string; kept in SourcePropertyNames, which the
    /// editor metadata and the issue scanner read.
    /// </summary>
    public string SourcePropertyName
    {
        get => SourcePropertyNames is null ? null : string.Join(",", SourcePropertyNames);
        // Empty entries are dropped, so "a,,b" stores ["a","b"], and spaces are kept, so "a, b"
        // stores "a" and " b". A null value clears the array, and the getter then returns null.
        set => SourcePropertyNames = value?.Split(',', StringSplitOptions.RemoveEmptyEntries);
    }
    public string[] SourcePropertyNames { get; set; }
    public PropertyCombinationType SourcePropertyCombinationType { get; set; }
    public string Language { get; set; }

    public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
    {
        // Acts only when the value under this key is an ExtendedMetadata instance, which is then
        // given this attribute through ModifyMetadata.
        if (context.DisplayMetadata.AdditionalValues["epi:extendedmetadata"] is ExtendedMetadata extendedMetadata)
        {
            extendedMetadata.ModifyMetadata(this);
        }
    }
}
