// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Data;

/// <summary>The id of an object in the dynamic data store.</summary>
public class Identity
{
    public Identity(Guid externalId) => ExternalId = externalId;

    public Guid ExternalId { get; }

    public static Identity NewIdentity() => new(Guid.NewGuid());

    public override bool Equals(object? obj) => obj is Identity other && other.ExternalId == ExternalId;
    public override int GetHashCode() => ExternalId.GetHashCode();
    public override string ToString() => ExternalId.ToString();
}
