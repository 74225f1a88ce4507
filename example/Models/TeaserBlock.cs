// The example site's block type: a teaser with a heading, a text and an image.
using Dorvatix.CMS.AiAssistant;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace Example.Models;

[ContentType(DisplayName = "Teaser block", GUID = "0c9d3a7e-51b2-4f4a-8f36-7a2de2c4b702")]
public class TeaserBlock : BlockData
{
    [CultureSpecific]
    [AiAssistant]
    public virtual string Heading { get; set; }

    [CultureSpecific]
    [AiIntroductionGenerator(nameof(Heading))]
    public virtual string Text { get; set; }

    public virtual ContentReference Image { get; set; }

    [CultureSpecific]
    [AiAltTextGenerator(nameof(Image))]
    public virtual string ImageAltText { get; set; }
}
