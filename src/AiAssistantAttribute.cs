using EPiServer.Shell.ObjectEditing;
using Dorvatix.CMS.AiAssistant.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;

namespace Dorvatix.CMS.AiAssistant;

/// <summary>
/// Marks a property for AI suggestions; Prompt holds the prompt type to use.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class AiAssistantAttribute : Attribute, IDisplayMetadataProvider, IMetadataDetailsProvider
{
    public Type Prompt { get; set; }
    public string Tone { get; set; }
    public string Format { get; set; }
    public string Length { get; set; }
    public int MaxLength { get; set; }
    public string Text { get; set; }
    public string SourcePropertyName { get; set; }

    public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
    {
        // Only acts when the editor has attached extended metadata; otherwise the attribute has no
        // effect.
        if (context.DisplayMetadata.AdditionalValues["epi:extendedmetadata"] is ExtendedMetadata extendedMetadata)
        {
            extendedMetadata.ModifyMetadata(this);
        }
    }
}
