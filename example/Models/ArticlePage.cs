// The example site's page type: the start page and the article pages use it.
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant;
using Dorvatix.CMS.AiAssistant.Faqs;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Shell.ObjectEditing;

namespace Example.Models;

/// <summary>
/// The GUID identifies this content type in the CMS, so changing it makes the CMS treat the class
/// as a different type from the one existing pages were saved under.
/// </summary>
[ContentType(DisplayName = "Article page", GUID = "6f1f3c52-8a4e-4c3e-9d55-2b7f0f1a9c01")]
public class ArticlePage : PageData
{
    [CultureSpecific]
    [AiAssistant]
    public virtual string Heading { get; set; }

    [CultureSpecific]
    [AiIntroductionGenerator(nameof(MainBody))]
    [UIHint("ai-textarea")]
    public virtual string Introduction { get; set; }

    [CultureSpecific]
    public virtual XhtmlString MainBody { get; set; }

    /// <summary>
    /// The attribute arguments use nameof, so renaming Heading or MainBody updates these references
    /// rather than leaving stale property names.
    /// </summary>
    [CultureSpecific]
    [AiMetaTitleGenerator(nameof(Heading), nameof(MainBody))]
    public virtual string MetaTitle { get; set; }

    [CultureSpecific]
    [AiMetaDescriptionGenerator(nameof(MainBody))]
    [UIHint("ai-textarea")]
    public virtual string MetaDescription { get; set; }

    /// <summary>
    /// Image has no CultureSpecific attribute, so all language versions share one image, while
    /// ImageAltText below varies per language.
    /// </summary>
    public virtual ContentReference Image { get; set; }

    [CultureSpecific]
    [AiAltTextGenerator(nameof(Image))]
    public virtual string ImageAltText { get; set; }

    /// <summary>
    /// The editor comes from FaqListEditorDescriptor instead of the default editor for an IList
    /// property.
    /// </summary>
    [CultureSpecific]
    [AiFaqsGenerator(nameof(MainBody))]
    [EditorDescriptor(EditorDescriptorType = typeof(FaqListEditorDescriptor))]
    public virtual IList<Faq> Faqs { get; set; }

    public virtual ContentArea MainContentArea { get; set; }
}
