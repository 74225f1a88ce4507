/*
 * Resolves the page the editor attached to the chat message: it must parse as a content
 * reference, belong to the chat's site, exist in the attached language and be readable by the
 * editor (ChatContentAccess). The result names the page and its public URL.
 */
using Dorvatix.CMS.AiAssistant.Chat.Tool.PageContent;
using EPiServer.Core;
using EPiServer.Logging;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageIdentity;

internal sealed class PageIdentityChatService(ChatContentAccess contentAccess, IPageContentFetcher pageContentFetcher) : IPageIdentityResolver
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(PageIdentityChatService));

    public async Task<PageIdentityChatResult> GetIdentityAsync(ChatToolExecutionContext context, CancellationToken cancellationToken)
    {
        if (context.PageContext is not { ContentId.Length: > 0 } pageContext)
            return Failure(PageContextChatConstants.ErrorCodes.PageContextRequired);
        if (!ContentReference.TryParse(pageContext.ContentId, out var contentLink) || ContentReference.IsNullOrEmpty(contentLink))
            return Failure(PageContextChatConstants.ErrorCodes.InvalidContext);

        try
        {
            var readable = await contentAccess.FindReadableAsync(context, contentLink, pageContext.Language, cancellationToken);
            if (readable is null)
                return Failure(PageContextChatConstants.ErrorCodes.PageNotFound);

            var content = readable.Content;
            return new PageIdentityChatResult
            {
                ContentReference = content.ContentLink.ToReferenceWithoutVersion(),
                ContentGuid = content.ContentGuid,
                Language = readable.Language ?? pageContext.Language,
                Name = content.Name,
                PublicUrl = pageContentFetcher.GetPublicUrl(content.ContentLink.ToReferenceWithoutVersion(), readable.Language, readable.Application)
            };
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Error("Chat page identity lookup failed.", exception);
            return Failure(PageIdentityChatConstants.ErrorCodes.LookupFailed);
        }
    }

    private static PageIdentityChatResult Failure(string error) => new() { Status = ChatToolStatuses.Error, Error = error };
}
