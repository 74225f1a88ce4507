/*
 * Reads the rendered text of a CMS page for the chat: the attached page by default, or another
 * page of the chat's site by content id. The page must be readable by the editor in the requested
 * language. The published page is fetched from its public URL; the latest preview from its preview
 * URL with the editor's cookies (stored from the chat request). Scripts and styles are dropped,
 * whitespace collapsed and the text capped at MaximumContentLength.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using EPiServer.Core;
using EPiServer.Logging;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageContent;

/// <summary>
/// Every path returns a JSON string, and failures carry an error code instead of throwing, except
/// cancellation.
/// </summary>
internal sealed class PageContentChatService(ChatContentAccess contentAccess, IPageContentFetcher fetcher)
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(PageContentChatService));

    public async Task<string> ExecuteAsync(ChatToolExecutionContext context, JsonElement arguments, CancellationToken cancellationToken)
    {
        // Argument errors return before any content or network access; the code is the one
        // TryReadArguments set.
        if (!TryReadArguments(context, arguments, out var contentId, out var language, out var preview, out var error))
            return Error(error);

        // The id must parse as a content reference and must not be the empty reference.
        if (!ContentReference.TryParse(contentId, out var contentLink) || ContentReference.IsNullOrEmpty(contentLink))
            return Error(PageContentChatConstants.Errors.InvalidArguments);

        try
        {
            // Any null result is reported as PageNotFound.
            var readable = await contentAccess.FindReadableAsync(context, contentLink, language, cancellationToken);
            if (readable is null)
                return Error(PageContextChatConstants.ErrorCodes.PageNotFound);

            // The version is dropped, so the URL addresses the page rather than the version named
            // in the request.
            var reference = readable.Content.ContentLink.ToReferenceWithoutVersion();
            // Only the public URL takes the site application found with the readable content; a
            // null or empty URL ends as ContentLookupFailed.
            var url = preview ? fetcher.GetPreviewUrl(reference, language) : fetcher.GetPublicUrl(reference, language, readable.Application);
            if (string.IsNullOrEmpty(url))
                return Error(PageContentChatConstants.Errors.ContentLookupFailed);

            // Cookies and origin come from the per-request data; when a key is absent the value
            // stays null.
            context.Data.TryGetValue(PageContentChatTool.CookieKey, out var cookieHeader);
            context.Data.TryGetValue(PageContentChatTool.OriginKey, out var origin);
            // An origin that is not a valid absolute URI makes the Uri constructor throw, which
            // ends as ContentLookupFailed.
            var (statusCode, html) = await fetcher.GetPageTextAsync(url, preview, cookieHeader, origin is null ? null : new Uri(origin), cancellationToken);
            // Any status other than 200 is returned with its numeric HTTP status.
            if (statusCode != HttpStatusCode.OK)
                return JsonSerializer.Serialize(new { status = ChatToolStatuses.Error, error = PageContentChatConstants.Errors.ContentLookupFailed, httpStatus = (int)statusCode }, ChatToolJson.RelaxedOptions);

            var text = ExtractText(html);
            // Length is in UTF-16 chars: a text one char over the cap is cut to the cap and
            // truncated is true.
            var truncated = text.Length > PageContentChatConstants.MaximumContentLength;
            return JsonSerializer.Serialize(new
            {
                status = ChatToolStatuses.Success,
                page = new { ContentId = reference.ToString(), readable.Content.Name, Language = readable.Language, Url = url, State = preview ? "preview" : "public" },
                text = truncated ? text[..PageContentChatConstants.MaximumContentLength] : text,
                truncated
            }, ChatToolJson.RelaxedOptions);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Error("Chat page content lookup failed.", exception);
            return Error(PageContentChatConstants.Errors.ContentLookupFailed);
        }
    }

    /// <summary>
    /// content_id null means the attached page, whose language is then the default. At most one
    /// of get_last_public and get_last_preview may be true; neither means the public page.
    /// </summary>
    internal static bool TryReadArguments(ChatToolExecutionContext context, JsonElement arguments, out string contentId, out string language, out bool preview, out string error)
    {
        // Every out value is set first, so each early false leaves defined values and
        // InvalidArguments as the error.
        contentId = string.Empty;
        language = string.Empty;
        preview = false;
        error = PageContentChatConstants.Errors.InvalidArguments;
        if (arguments.ValueKind != JsonValueKind.Object)
            return false;

        string? requested = null;
        // content_id may be a string or a number; a number keeps its raw JSON text, so 123 becomes
        // "123". Any other kind is rejected.
        if (arguments.TryGetProperty(PageContentChatConstants.ParameterNames.ContentId, out var idElement))
        {
            if (idElement.ValueKind == JsonValueKind.String)
                requested = idElement.GetString();
            else if (idElement.ValueKind == JsonValueKind.Number)
                requested = idElement.GetRawText();
            else if (idElement.ValueKind != JsonValueKind.Null)
                return false;
        }

        // Absent or null flags read as false; both true is rejected.
        if (!TryReadFlag(arguments, PageContentChatConstants.ParameterNames.GetLastPublic, out var lastPublic)
            || !TryReadFlag(arguments, PageContentChatConstants.ParameterNames.GetLastPreview, out preview)
            || (lastPublic && preview))
        {
            return false;
        }

        var pageContext = context.PageContext;
        // A blank id falls back to the attached page; without one the error is
        // PageContextRequired.
        if (string.IsNullOrWhiteSpace(requested))
        {
            if (pageContext is not { ContentId.Length: > 0 })
            {
                error = PageContextChatConstants.ErrorCodes.PageContextRequired;
                return false;
            }

            requested = pageContext.ContentId;
        }

        // Length is checked before trimming. The attached page's language, or empty without a
        // page, is the default passed to the language reader, and an empty result is rejected.
        if (requested.Length > PageContentChatConstants.MaximumContentReferenceLength
            || !ChatLanguage.TryReadArgument(arguments, PageContentChatConstants.ParameterNames.Language, pageContext?.Language ?? string.Empty, out language)
            || string.IsNullOrEmpty(language))
        {
            return false;
        }

        contentId = requested.Trim();
        return true;
    }

    /// <summary>
    /// True means the flag is usable: missing or null gives false, a boolean gives its value, and
    /// any other kind fails.
    /// </summary>
    private static bool TryReadFlag(JsonElement arguments, string name, out bool value)
    {
        value = false;
        if (!arguments.TryGetProperty(name, out var element) || element.ValueKind == JsonValueKind.Null)
            return true;
        if (element.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
            return false;

        value = element.GetBoolean();
        return true;
    }

    internal static string ExtractText(string html)
    {
        var document = new HtmlDocument();
        document.LoadHtml(html ?? string.Empty);
        // Materialized first because removing nodes while enumerating Descendants would change the
        // sequence being read; removal also drops each node's children.
        foreach (var node in document.DocumentNode.Descendants().Where(node => node.Name is "script" or "style" or "noscript" or "template" or "svg").ToList())
            node.Remove();

        // Falls back to the whole document when there is no body element, as with a fragment.
        var root = document.DocumentNode.SelectSingleNode("//body") ?? document.DocumentNode;
        // Text nodes are joined with a space, so the text of adjacent elements does not run together.
        var text = string.Join(" ", root.DescendantsAndSelf().Where(node => node.NodeType == HtmlNodeType.Text).Select(node => HtmlEntity.DeEntitize(node.InnerText)));
        // Every whitespace run, including line breaks and the joining spaces, becomes one space.
        return Regex.Replace(text, @"\s+", " ").Trim();
    }

    /// <summary>
    /// Uses the relaxed options, like the success result.
    /// </summary>
    private static string Error(string error) => JsonSerializer.Serialize(new { status = ChatToolStatuses.Error, error }, ChatToolJson.RelaxedOptions);
}
