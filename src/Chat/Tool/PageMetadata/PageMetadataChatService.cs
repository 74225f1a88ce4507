/*
 * Reads the metadata of the page attached to the chat: its identity, content type, the loaded
 * version's publish state and window, the audit fields of the loaded version (who saved it and
 * when; the version store keeps no creation fields) and the parent breadcrumb (up to
 * MaximumBreadcrumbDepth ancestors, stopping at the site's start page or at a parent the editor
 * cannot read).
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Chat.Tool.PageIdentity;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Logging;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageMetadata;

/// <summary>
/// Called by PageMetadataChatTool. It first resolves the attached page through
/// IPageIdentityResolver, then looks the page up again through ChatContentAccess. It then fills the
/// result from the loaded content, the content type repository, the version repository and a walk
/// up the parent chain.
/// </summary>
internal sealed class PageMetadataChatService(
    IPageIdentityResolver identityResolver,
    ChatContentAccess contentAccess,
    IContentLoader contentLoader,
    IContentTypeRepository contentTypeRepository,
    IContentVersionRepository contentVersionRepository)
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(PageMetadataChatService));

    public async Task<PageMetadataChatResult> GetMetadataAsync(ChatToolExecutionContext context, CancellationToken cancellationToken)
    {
        // The identity step already handles a missing page context, an unparsable id and an
        // unreadable page, and its error code is passed on when it has one.
        var identity = await identityResolver.GetIdentityAsync(context, cancellationToken);
        // A success without a ContentReference also fails here and falls back to PageNotFound.
        if (identity.Status != ChatToolStatuses.Success || identity.ContentReference is null)
            return new PageMetadataChatResult { Status = ChatToolStatuses.Error, Error = identity.Error ?? PageMetadataChatConstants.ErrorCodes.PageNotFound };

        try
        {
            // The identity result holds no content object and no application, so the page is
            // looked up again. This lookup also supplies readable.Application, whose EntryPoint
            // ends the breadcrumb.
            var readable = await contentAccess.FindReadableAsync(context, identity.ContentReference, identity.Language, cancellationToken);
            if (readable is null)
                return new PageMetadataChatResult { Status = ChatToolStatuses.Error, Error = PageMetadataChatConstants.ErrorCodes.PageNotFound };

            var content = readable.Content;
            // Content that does not implement IVersionable gets a null Version.
            var versionable = content as IVersionable;
            // When the version repository returns null, Audit is null.
            var savedVersion = contentVersionRepository.Load(content.ContentLink);
            // GetHierarchy appends to this same list object, so the Warnings assigned below
            // include whatever the walk added.
            var warnings = new List<string>();
            // ContentType falls back to an empty string when the type is not found. Language and
            // PublicUrl come from the identity, not from the reloaded content.
            return new PageMetadataChatResult
            {
                Page = new PageMetadataPage
                {
                    ContentId = content.ContentLink.ID,
                    ContentGuid = content.ContentGuid,
                    CmsName = content.Name,
                    ContentType = contentTypeRepository.Load(content.ContentTypeID)?.Name ?? string.Empty,
                    Language = identity.Language,
                    PublicUrl = identity.PublicUrl,
                    Version = versionable is null ? null : new PageMetadataVersion
                    {
                        Status = versionable.Status.ToString(),
                        StartPublish = versionable.StartPublish,
                        StopPublish = versionable.StopPublish
                    },
                    Audit = savedVersion is null ? null : new PageMetadataAudit
                    {
                        Changed = savedVersion.Saved,
                        ChangedBy = savedVersion.SavedBy,
                        Saved = savedVersion.Saved
                    },
                    Hierarchy = GetHierarchy(context, content, readable.Application, identity.Language, warnings)
                },
                Warnings = warnings
            };
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Cancellation is excluded by the filter and propagates to the caller. Every other
            // failure is logged here.
            Logger.Error("Chat page metadata lookup failed.", exception);
            // The exception text stays in the log, and the caller gets only the LookupFailed code.
            return new PageMetadataChatResult { Status = ChatToolStatuses.Error, Error = PageMetadataChatConstants.ErrorCodes.LookupFailed };
        }
    }

    /// <summary>
    /// Walks up from the page; the breadcrumb lists ancestor names from the top down.
    /// </summary>
    private PageMetadataHierarchy GetHierarchy(ChatToolExecutionContext context, IContent content, UnifiedApplication application, string language, List<string> warnings)
    {
        // Filled by inserting at the front, so the names read from the top down.
        var names = new List<string>();
        // Set only once, to the first ancestor reached, which is the immediate parent.
        PageMetadataAncestor? parent = null;
        var current = content;
        // The walk stops when there is no parent or when the current item is the site's entry
        // point, compared without the version. For a page under A under the start page, A is added
        // first, then the start page, giving [start, A]. A page that is itself the start page gets
        // no parent and an empty breadcrumb.
        while (!ContentReference.IsNullOrEmpty(current.ParentLink)
               && !current.ContentLink.CompareToIgnoreWorkID(application.EntryPoint))
        {
            // The check runs only while another parent still remains, so the truncation warning
            // means ancestors were actually left out.
            if (names.Count >= PageMetadataChatConstants.MaximumBreadcrumbDepth)
            {
                warnings.Add(PageMetadataChatConstants.Warnings.HierarchyTruncated);
                break;
            }

            // The parent must exist in the same language and be readable by the principal.
            // Otherwise the walk stops and keeps the names gathered so far.
            if (!contentLoader.TryGet(current.ParentLink, new LanguageSelector(language), out IContent ancestor)
                || !contentAccess.CanRead(ancestor, context.Principal))
            {
                warnings.Add(PageMetadataChatConstants.Warnings.HierarchyIncomplete);
                break;
            }

            // The ??= keeps the first ancestor found.
            parent ??= new PageMetadataAncestor { ContentId = ancestor.ContentLink.ID, Name = ancestor.Name };
            names.Insert(0, ancestor.Name);
            current = ancestor;
        }

        return new PageMetadataHierarchy { Parent = parent, Breadcrumb = names };
    }
}
