// Part of the CMS stand-in (EPiServer.*): an application with its own assets folder.
using EPiServer.Core;

namespace EPiServer.Applications;

public interface IResourceableApplication
{
    ContentReference AssetsRoot { get; }
}
