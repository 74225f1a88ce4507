// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Framework.Blobs;

namespace EPiServer.Core;

public interface IBinaryStorable
{
    Blob BinaryData { get; set; }
}
