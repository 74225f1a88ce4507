/*
 * Adds the assistant's instructions and option groups to a property's editor configuration under
 * the key aiAssistantOptions, fetching the options service from the service locator on every call.
 */
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;

namespace Dorvatix.CMS.AiAssistant.AiOptions;

public class AiOptionsMetadataExtender : IMetadataExtender
{
    public void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        IAiOptionsService aiOptionsService = ServiceLocator.Current.GetInstance<IAiOptionsService>();

        var aiOptionsResult = aiOptionsService.GetAiOptions();

        metadata.EditorConfiguration["aiAssistantOptions"] = aiOptionsResult.Data;
    }
}
