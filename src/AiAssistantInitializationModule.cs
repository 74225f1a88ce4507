/*
 * Runs as a CMS initializable module at startup and registers an AiOptionsMetadataExtender as a
 * metadata handler for ContentData, so the editor's content property metadata passes through that
 * extender; shutdown does nothing.
 */
using EPiServer.Core;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using Dorvatix.CMS.AiAssistant.AiOptions;

namespace Dorvatix.CMS.AiAssistant;

[InitializableModule]
public class AiAssistantInitializationModule : IInitializableModule
{
    public void Initialize(InitializationEngine context)
    {
        var metadataHandlerRegistry = context.Locate.Advanced.GetInstance<MetadataHandlerRegistry>();

        metadataHandlerRegistry.RegisterMetadataHandler(typeof(ContentData), new AiOptionsMetadataExtender());
    }

    public void Uninitialize(InitializationEngine context)
    {
    }
}
