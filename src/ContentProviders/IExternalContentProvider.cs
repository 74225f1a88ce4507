/*
 * Public contract for a named provider that lists its content as ContentUsage entries.
 */
using System.Collections.Generic;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.ContentProviders;

public interface IExternalContentProvider
{
    string Name { get; }

    IEnumerable<ContentUsage> ListContent();
}
