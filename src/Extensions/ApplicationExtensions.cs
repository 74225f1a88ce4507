/*
 * Read helpers over a CMS Application that return routing and asset details only when the
 * application implements the matching capability interface. Otherwise they return an empty
 * reference or null. The application id is derived from the application name alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EPiServer.Applications;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;

namespace Dorvatix.CMS.AiAssistant.Extensions;

public static class ApplicationExtensions
{
    public static Guid GetApplicationId(this Application application)
    {
        return ApplicationIdResolver.GetApplicationId(application.Name);
    }

    public static ContentReference GetEntryPoint(this Application application)
    {
        // Non-routable applications get EmptyReference rather than null, unlike the other helpers
        // here.
        return application is IRoutableApplication routableApp
            ? routableApp.EntryPoint
            : ContentReference.EmptyReference;
    }

    public static ContentReference? GetAssetsRoot(this Application application)
    {
        // Null means the application has no assets root capability, not that the root is empty.
        return application is IResourceableApplication resourceableApp
            ? resourceableApp.AssetsRoot
            : null;
    }

    public static Uri? GetUrl(this Application application)
    {
        return application is IRoutableApplication routableApp
            ? routableApp.Url
            : null;
    }

    /// <summary>
    /// Null means the application is not routable; for a routable one, its own lookup picks the
    /// host for the given culture.
    /// </summary>
    public static ApplicationHost? GetPrimaryHost(this Application application, CultureInfo cultureInfo)
    {
        if (application is not IRoutableApplication routableApp)
        {
            return null;
        }

        return routableApp.GetPrimaryHost(cultureInfo);
    }

    /// <summary>
    /// Null rather than an empty sequence marks a non-routable application, so callers must check
    /// before enumerating.
    /// </summary>
    public static IEnumerable<ApplicationHost>? GetHosts(this Application application)
    {
        if (application is not IRoutableApplication routableApp)
        {
            return null;
        }

        return routableApp.GetHosts();
    }
}
