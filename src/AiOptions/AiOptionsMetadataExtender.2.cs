using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;

namespace Dorvatix.CMS.AiAssistant.AiOptions;

/// <summary>
/// Extends the metadata (config) that is sent to the selectone property editor with our AI options
/// </summary>
public class AiOptionsMetadataExtender : IMetadataExtender
{
    public void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<System.Attribute> attributes)
    {
        // Resolved through the service locator on each call, because the extender is a metadata
        // hook rather than a constructor-injected type.
        IAiOptionsService aiOptionsService = ServiceLocator.Current.GetInstance<IAiOptionsService>();

        var availableOptions = aiOptionsService.GetAiOptions();
        // Only the data is passed on; the success flag and message of the result are dropped here.
        var options = availableOptions.Data;

        // Add the AI options to the editor configuration, so that the selectone editor can use them
        metadata.EditorConfiguration["aiAssistantOptions"] = options;
    }
}
