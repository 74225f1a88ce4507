// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public class ContentReferenceComparer : IEqualityComparer<ContentReference>
{
    private readonly bool _ignoreVersion;

    private ContentReferenceComparer(bool ignoreVersion) => _ignoreVersion = ignoreVersion;

    public static ContentReferenceComparer IgnoreVersion { get; } = new(true);

    public bool Equals(ContentReference? x, ContentReference? y)
        => x is null || y is null ? x is null && y is null : _ignoreVersion ? x.CompareToIgnoreWorkID(y) : x.Equals(y);

    public int GetHashCode(ContentReference obj)
        => _ignoreVersion ? HashCode.Combine(obj.ID, obj.ProviderName ?? string.Empty) : obj.GetHashCode();
}
