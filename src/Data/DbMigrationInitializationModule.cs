/*
 * Reads the add-on options from the service container, exits unless activation reports the
 * assistant enabled, then resolves the migration manager and calls Migrate. Each stage has its own
 * try block, so an options failure returns before activation is checked.
 */
using System;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure.Activation;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Data;

/// <summary>
/// Runs after the service container is set up, so context.Services can resolve services.
/// </summary>
[ModuleDependency(typeof(ServiceContainerInitialization))]
public class DbMigrationInitializationModule : IInitializableModule
{
    public void Initialize(InitializationEngine context)
    {
        DorvatixOptions licenseKey;
        try
        {
            licenseKey = context.Services.GetService<DorvatixOptions>();
        }
        catch (Exception ex)
        {
            LogManager.GetLogger(typeof(DbMigrationInitializationModule)).Error(ex.Message, ex);
            return;
        }

        if (!AiAssistantActivation.IsEnabled(licenseKey))
        {
            return;
        }

        try
        {
            // The manager and its executor are scoped, so they are resolved from a scope of their own.
            using var scope = context.Services.CreateScope();
            IDbMigrationManager svc = scope.ServiceProvider.GetService<IDbMigrationManager>();

            // A missing registration means nothing to migrate, so it exits quietly.
            if (svc is null)
            {
                return;
            }

            svc.Migrate();
        }
        catch (Exception ex)
        {
            LogManager.GetLogger(typeof(DbMigrationInitializationModule)).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Nothing is undone on shutdown.
    /// </summary>
    public void Uninitialize(InitializationEngine context)
    { }
}
