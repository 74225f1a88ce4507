// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

/// <summary>Points at a content item (ID), optionally at one version of it (WorkID) in a provider.</summary>
public class ContentReference : IComparable
{
    public static readonly ContentReference EmptyReference = new();

    public ContentReference() { }
    public ContentReference(int contentId) => ID = contentId;
    public ContentReference(int contentId, int versionId) { ID = contentId; WorkID = versionId; }
    public ContentReference(int contentId, int versionId, string providerName) { ID = contentId; WorkID = versionId; ProviderName = providerName; }
    public ContentReference(string complexReference)
    {
        if (!TryParseParts(complexReference, out var id, out var work, out var provider))
            throw new FormatException($"'{complexReference}' is not a content reference.");
        ID = id; WorkID = work; ProviderName = provider;
    }

    public int ID { get; set; }
    public int WorkID { get; set; }
    public string? ProviderName { get; set; }

    public static bool IsNullOrEmpty(ContentReference? contentLink) => contentLink is null || contentLink.ID == 0;

    public static bool TryParse(string? complexReference, out ContentReference result)
    {
        if (TryParseParts(complexReference, out var id, out var work, out var provider))
        {
            result = new ContentReference(id, work, provider!);
            return true;
        }
        result = EmptyReference;
        return false;
    }

    private static bool TryParseParts(string? value, out int id, out int work, out string? provider)
    {
        id = 0; work = 0; provider = null;
        if (string.IsNullOrWhiteSpace(value)) return false;
        var parts = value.Trim().Split('_');
        if (!int.TryParse(parts[0], out id) || id < 0) return false;
        if (parts.Length > 1 && parts[1].Length > 0 && !int.TryParse(parts[1], out work)) return false;
        if (parts.Length > 2) provider = string.Join("_", parts.Skip(2));
        return parts.Length <= 3 || provider is not null;
    }

    public ContentReference ToReferenceWithoutVersion() => new(ID, 0, ProviderName!);

    public bool CompareToIgnoreWorkID(ContentReference? other)
        => other is not null && other.ID == ID && string.Equals(other.ProviderName ?? "", ProviderName ?? "", StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj)
        => obj is ContentReference other && other.ID == ID && other.WorkID == WorkID
           && string.Equals(other.ProviderName ?? "", ProviderName ?? "", StringComparison.OrdinalIgnoreCase);

    public override int GetHashCode() => HashCode.Combine(ID, WorkID, (ProviderName ?? "").ToLowerInvariant());

    public int CompareTo(object? obj) => obj is ContentReference o ? ID.CompareTo(o.ID) : 1;

    public static bool operator ==(ContentReference? a, ContentReference? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ContentReference? a, ContentReference? b) => !(a == b);

    public override string ToString()
    {
        var s = ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (WorkID != 0 || !string.IsNullOrEmpty(ProviderName)) s += "_" + (WorkID != 0 ? WorkID.ToString(System.Globalization.CultureInfo.InvariantCulture) : "");
        if (!string.IsNullOrEmpty(ProviderName)) s += "_" + ProviderName;
        return s;
    }
}
