/*
 * Registers a list of XhtmlStringFaq items as a custom property type for content.
 */
using EPiServer.Core;
using EPiServer.PlugIn;

namespace Dorvatix.CMS.AiAssistant.Faqs.XhtmlStringFaqs
{
    [PropertyDefinitionTypePlugIn(GUID = "b17156aa-2dd3-492c-be1a-ecac05d20a55")]
    public class XhtmlStringFaqsPropertyList : PropertyList<XhtmlStringFaq>
    {
    }
}
