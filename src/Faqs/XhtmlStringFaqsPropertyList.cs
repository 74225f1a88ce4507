/*
 * Registers a list property type that stores XhtmlStringFaq items on content.
 */
using EPiServer.Core;
using EPiServer.PlugIn;

namespace Dorvatix.CMS.AiAssistant.Faqs;

[PropertyDefinitionTypePlugIn(GUID = "b17156aa-2dd3-492c-be1a-ecac05d20a55")]
public class XhtmlStringFaqsPropertyList : PropertyList<XhtmlStringFaq>
{
}
