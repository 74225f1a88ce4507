// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public static class ContentReferenceComparer
{
    public static IEqualityComparer<ContentReference> IgnoreVersion { get; } = new IgnoreVersionComparer();

    private sealed class IgnoreVersionComparer : IEqualityComparer<ContentReference>
    {
        public bool Equals(ContentReference? x, ContentReference? y) => x is null ? y is null : x.CompareToIgnoreWorkID(y!);
        public int GetHashCode(ContentReference obj) => HashCode.Combine(obj.ID, (obj.ProviderName ?? "").ToLowerInvariant());
    }
}
