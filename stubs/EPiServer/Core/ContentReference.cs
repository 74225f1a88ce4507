// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

/// <summary>Points at a content item: its id, optionally a version (WorkID) and a provider.</summary>
public class ContentReference : IEquatable<ContentReference>, IComparable<ContentReference>
{
    /// <summary>
    /// The shared empty reference can be changed through the public ID, WorkID and ProviderName
    /// setters in this stub, so a change would show wherever it serves as a default; in EPiServer
    /// it is read-only, and setting its properties throws.
    /// </summary>
    public static readonly ContentReference EmptyReference = new();
    public static ContentReference RootPage { get; set; } = EmptyReference;
    public static ContentReference StartPage { get; set; } = EmptyReference;

    public ContentReference() { }

    public ContentReference(int contentID) => ID = contentID;

    public ContentReference(int contentID, int versionID) : this(contentID) => WorkID = versionID;

    public ContentReference(int contentID, int versionID, string providerName) : this(contentID, versionID) => ProviderName = providerName;

    /// <summary>Parses "id", "id_workid" or "id_workid_provider".</summary>
    public ContentReference(string complexReference)
    {
        if (!TryParseParts(complexReference, out var id, out var workId, out var provider))
            throw new EPiServerException($"'{complexReference}' is not a content reference.");
        ID = id;
        WorkID = workId;
        ProviderName = provider;
    }

    public int ID { get; set; }
    public int WorkID { get; set; }
    public string? ProviderName { get; set; }

    public static bool IsNullOrEmpty(ContentReference? contentLink) => contentLink is null || contentLink.ID == 0 && string.IsNullOrEmpty(contentLink.ProviderName);

    public static bool TryParse(string? complexReference, out ContentReference result)
    {
        if (TryParseParts(complexReference, out var id, out var workId, out var provider))
        {
            result = new ContentReference(id, workId, provider!);
            return true;
        }
        result = EmptyReference;
        return false;
    }

    private static bool TryParseParts(string? value, out int id, out int workId, out string? provider)
    {
        id = 0; workId = 0; provider = null;
        if (string.IsNullOrWhiteSpace(value)) return false;
        var parts = value.Trim().Split('_', 3);
        if (!int.TryParse(parts[0], out id) || id < 0) return false;
        if (parts.Length > 1 && parts[1].Length > 0 && !int.TryParse(parts[1], out workId)) return false;
        if (parts.Length > 2 && parts[2].Length > 0) provider = parts[2];
        return true;
    }

    public ContentReference ToReferenceWithoutVersion() => new(ID, 0, ProviderName!);

    public ContentReference CreateWritableClone() => new(ID, WorkID, ProviderName!);

    public bool CompareToIgnoreWorkID(ContentReference? other)
        => other is not null && ID == other.ID && string.Equals(ProviderName ?? string.Empty, other.ProviderName ?? string.Empty, StringComparison.Ordinal);

    public bool Equals(ContentReference? other) => CompareToIgnoreWorkID(other) && WorkID == other!.WorkID;

    public override bool Equals(object? obj) => obj is ContentReference other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(ID, WorkID, ProviderName ?? string.Empty);

    public int CompareTo(ContentReference? other) => other is null ? 1 : ID != other.ID ? ID.CompareTo(other.ID) : WorkID.CompareTo(other.WorkID);

    public static bool operator ==(ContentReference? x, ContentReference? y) => x is null ? y is null : x.Equals(y);

    public static bool operator !=(ContentReference? x, ContentReference? y) => !(x == y);

    public override string ToString()
        => WorkID == 0 && string.IsNullOrEmpty(ProviderName) ? ID.ToString()
        : string.IsNullOrEmpty(ProviderName) ? $"{ID}_{WorkID}" : $"{ID}_{WorkID}_{ProviderName}";
}
