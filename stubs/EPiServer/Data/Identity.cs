// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Data;

/// <summary>The id of an object in the dynamic data store.</summary>
public class Identity : IEquatable<Identity>
{
    public Identity() : this(Guid.NewGuid()) { }

    public Identity(Guid externalId) => ExternalId = externalId;

    public Guid ExternalId { get; }

    public static Identity NewIdentity() => new();

    public bool Equals(Identity? other) => other is not null && other.ExternalId == ExternalId;

    public override bool Equals(object? obj) => obj is Identity other && Equals(other);

    public override int GetHashCode() => ExternalId.GetHashCode();

    public override string ToString() => ExternalId.ToString();
}
