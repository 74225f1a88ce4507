/*
 * Contract for finding the folder that holds FAQ block content for an owner, with a Priority
 * value. The default TryResolveExisting and CreateFolder both delegate to the obsolete TryResolve,
 * whose default finds nothing. Unless an implementation overrides them, CreateFolder therefore
 * returns EmptyReference.
 */
using EPiServer.Core;
using System;

namespace Dorvatix.CMS.AiAssistant.Faqs;

public interface IFaqBlockContentFolderResolver
{
    int Priority { get; }

    bool TryResolveExisting(ContentReference ownerContentLink, out ContentReference folderLink) =>
        TryResolve(ownerContentLink, out folderLink);

    /// <summary>
    /// Falls back to EmptyReference when TryResolve fails or yields a null link.
    /// </summary>
    ContentReference CreateFolder(ContentReference ownerContentLink) =>
        TryResolve(ownerContentLink, out ContentReference folderLink) && folderLink is not null
            ? folderLink
            : ContentReference.EmptyReference;

    [Obsolete("Use TryResolveExisting and CreateFolder.")]
    bool TryResolve(ContentReference ownerContentLink, out ContentReference folderLink)
    {
        folderLink = ContentReference.EmptyReference;
        return false;
    }
}
