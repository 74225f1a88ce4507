/*
 * Builds the list of content references for one content type and prefers current versions. The
 * default provider database supplies its current versions, and every other registered provider
 * adds its own content. If that database cannot be resolved, or a missing-member or type-load
 * error is thrown, it falls back to IContentModelUsage, which lists all versions. Either way, each
 * reference loses its version part and duplicates are removed. The two protected virtual methods
 * let a subclass replace the sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.Core.Internal;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

/// <summary>
/// Lists the content references of a content type.
/// </summary>
internal class ContentOfContentTypeLister
{
    private readonly IContentModelUsage _contentModelUsage;
    private readonly IContentProviderManager _providerManager;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Set on the first fallback, so the warning is logged only once per instance, however many
    /// content types fall back.
    /// </summary>
    private bool _isFallbackLogged;

    public ContentOfContentTypeLister(IContentModelUsage contentModelUsage, IContentProviderManager providerManager, IServiceProvider serviceProvider)
    {
        _contentModelUsage = contentModelUsage;
        _providerManager = providerManager;
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Lists the current content versions of a content type.
    /// </summary>
    public IReadOnlyList<ContentReference> List(ContentType contentType)
    {
        IEnumerable<ContentUsage> contentUsages;
        try
        {
            IEnumerable<ContentUsage> usagesOfDefaultProvider = ListCurrentVersionsOfDefaultProvider(contentType);
            if (usagesOfDefaultProvider is null)
            {
                contentUsages = ListAllVersions(contentType, reason: "the default provider database is not available");
            }
            else
            {
                // ToList forces enumeration inside the try block, so a missing-member or type-load
                // error raised lazily still reaches the fallback.
                contentUsages = usagesOfDefaultProvider
                    .Concat(ListContentOfOtherProviders(contentType))
                    .ToList();
            }
        }
        catch (Exception ex) when (ex is MissingMemberException or TypeLoadException)
        {
            // Only these two exception types fall back; any other exception propagates to the
            // caller.
            contentUsages = ListAllVersions(contentType, reason: ex.Message, ex);
        }

        // Stripping versions and then calling Distinct gives one reference per item, even from the
        // all-versions fallback. For example, 12_40 and 12_41 both become 12.
        return contentUsages
            .Select(x => x.ContentLink.ToReferenceWithoutVersion())
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Returns the current versions of the content of a content type, or null when the default
    /// provider database is not available.
    /// </summary>
    protected virtual IEnumerable<ContentUsage> ListCurrentVersionsOfDefaultProvider(ContentType contentType)
    {
        DefaultContentProviderDatabase defaultContentProviderDatabase = _serviceProvider.GetService<DefaultContentProviderDatabase>();
        // When no DefaultContentProviderDatabase is registered, this returns null, which List
        // takes as the signal to fall back.
        return defaultContentProviderDatabase?.ListContentOfContentType(contentType, true);
    }

    /// <summary>
    /// Returns the content usages for content of the content type from every provider that isn't the
    /// default provider.
    /// </summary>
    protected virtual IEnumerable<ContentUsage> ListContentOfOtherProviders(ContentType contentType)
    {
        List<ContentUsage> contentUsages = new List<ContentUsage>();
        _providerManager.ProviderMap.Iterate(contentProvider =>
        {
            // The default provider is skipped because ListCurrentVersionsOfDefaultProvider already
            // covers it.
            if (!contentProvider.IsDefaultProvider)
            {
                contentUsages.AddRange(contentProvider.ListContentOfContentType(contentType));
            }
        });

        return contentUsages;
    }

    /// <summary>
    /// Fallback to <see cref="IContentModelUsage.ListContentOfContentType(ContentType)" />, which
    /// lists all versions.
    /// </summary>
    private IEnumerable<ContentUsage> ListAllVersions(ContentType contentType, string reason, Exception exception = null)
    {
        if (!_isFallbackLogged)
        {
            _isFallbackLogged = true;
            LogManager.GetLogger(typeof(ContentOfContentTypeLister)).Log(Level.Warning, "Listing current content versions failed (" + reason + "); the issue scanner reads all versions instead.", exception);
        }

        return _contentModelUsage.ListContentOfContentType(contentType);
    }
}
