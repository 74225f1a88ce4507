/*
 * Holds what saving a rebuilt FAQ content area needs: the repository, the owning content, the save
 * action, and optional settings for unchanged items, drafts, edit permission and language.
 */
using System.Globalization;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed record FaqContentAreaSaveOptions(IContentRepository ContentRepository, ContentReference OwnerLink, SaveAction SaveAction)
{
    public bool KeepUnchangedItems { get; init; }

    public IFaqSharedDraftSource? DraftSource { get; init; }

    public IFaqEditPermission? EditPermission { get; init; }

    public CultureInfo? Language { get; init; }
}
