// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.Blobs;

/// <summary>Binary data of a media item, held in memory.</summary>
public class Blob
{
    private byte[] _data;

    public Blob(Uri id, byte[] data)
    {
        ID = id;
        _data = data ?? [];
    }

    public Uri ID { get; }

    public virtual Stream OpenRead() => new MemoryStream(_data, writable: false);
}
