// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Framework.Blobs;

/// <summary>Binary data held in memory.</summary>
public class Blob
{
    private readonly byte[] _bytes;

    public Blob(byte[] bytes) => _bytes = bytes;

    public virtual Stream OpenRead() => new MemoryStream(_bytes, writable: false);

    public byte[] ReadAllBytes() => (byte[])_bytes.Clone();
}
