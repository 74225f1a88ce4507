/*
 * At CMS startup, reads the add-on options from the service container. Only when activation allows
 * it does it register the AI options metadata extender for all ContentData, so editing metadata
 * for content is extended.
 */
namespace Dorvatix.CMS.AiAssistant.Infrastructure.Initialization;

using System;
using Dorvatix.CMS.AiAssistant.AiOptions;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure.Activation;
using EPiServer.Core;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Initialization;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using Microsoft.Extensions.DependencyInjection;

[ModuleDependency(typeof(CmsCoreInitialization))]
public class AiAssistantInitializationModule : IInitializableModule
{
    // This module only adds a runtime host guard before metadata extenders are wired.
    public void Initialize(InitializationEngine context)
    {
        DorvatixOptions? options;
        try
        {
            // A failure to build the options is logged and ends initialization, leaving the
            // extender unregistered rather than stopping site startup.
            options = context.Services.GetService<DorvatixOptions>();
        }
        catch (Exception ex)
        {
            LogManager.GetLogger(typeof(AiAssistantInitializationModule)).Error(ex.Message, ex);
            return;
        }

        // Null options count as disabled here.
        if (!AiAssistantActivation.IsEnabled(options))
        {
            return;
        }

        context.Services.GetRequiredService<MetadataHandlerRegistry>().RegisterMetadataHandler(typeof(ContentData), new AiOptionsMetadataExtender());
    }

    public void Uninitialize(InitializationEngine context)
    {
    }
}
