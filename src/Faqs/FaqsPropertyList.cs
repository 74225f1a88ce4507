/*
 * Registers a list of Faq items as a CMS property definition type.
 */
using EPiServer.PlugIn;

namespace Dorvatix.CMS.AiAssistant.Faqs;

[PropertyDefinitionTypePlugIn(GUID = "a5923dd0-c728-4ea0-95a2-60c7ac5b12dc")]
public class FaqsPropertyList() : EPiServer.Core.PropertyList<Faq>()
{
}
