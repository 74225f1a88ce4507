/*
 * Collects the content usages of every external provider into one list, in provider order. If any
 * provider fails, the whole listing stops and the usages gathered so far are discarded.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.ContentProviders;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

/// <summary>
/// Lists the content usages of external content providers.
/// </summary>
internal class ExternalContentLister
{
    public virtual List<ContentUsage> List(IEnumerable<IExternalContentProvider> externalContentProviders)
    {
        List<ContentUsage> contentUsages = new List<ContentUsage>();
        foreach (IExternalContentProvider externalContentProvider in externalContentProviders)
        {
            try
            {
                contentUsages.AddRange(externalContentProvider.ListContent());
            }
            catch (Exception ex)
            {
                // Rethrown with the provider's name so the caller can tell which source failed;
                // the original exception is kept as the inner exception.
                throw new InvalidOperationException("Cannot scan content usage for the external provider " + externalContentProvider.Name + ": " + ex.Message, ex);
            }
        }

        return contentUsages;
    }
}
