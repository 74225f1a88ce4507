// Part of the CMS stand-in (EPiServer.* is not served here): the one content provider, over the content store.
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.StandIn;

public class DefaultContentProvider(ContentStore store) : ContentProvider
{
    public override IList<ContentUsage> ListContentOfContentType(ContentType contentType) => store.ListContentOfContentType(contentType);
}
