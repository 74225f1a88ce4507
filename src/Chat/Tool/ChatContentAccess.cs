/*
 * Decides whether a chat tool may read a CMS content item by tying it to the caller's current
 * site, loading it in the requested language and checking the principal's access rights.
 * FindReadableAsync chains these three checks and returns null if any one fails. Otherwise it
 * pairs the content with its resolved site. Every lookup first strips the version from the
 * reference, so the checks apply to the content item and not to one stored version. A load that
 * yields content in a different language counts as not found.
 */
using System.Security.Claims;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal sealed class ChatContentAccess
{
    private readonly IContentLoader _contentLoader;
    private readonly IContentAccessEvaluator _contentAccessEvaluator;
    private readonly IUnifiedApplicationResolver _applicationResolver;

    public ChatContentAccess(
        IContentLoader contentLoader,
        IContentAccessEvaluator contentAccessEvaluator,
        IUnifiedApplicationResolver applicationResolver)
    {
        _contentLoader = contentLoader;
        _contentAccessEvaluator = contentAccessEvaluator;
        _applicationResolver = applicationResolver;
    }

    public async Task<ChatReadableContent?> FindReadableAsync(
        ChatToolExecutionContext context,
        ContentReference reference,
        string? language,
        CancellationToken cancellationToken)
    {
        // Removes the version part so the site lookup and the load both work on the content item
        // itself.
        ContentReference contentLink = reference.ToReferenceWithoutVersion();
        UnifiedApplication? application = await FindCurrentSiteAsync(
            context,
            contentLink,
            cancellationToken);

        // The site check runs first and short-circuits, so content from another site is never
        // loaded or checked for access.
        if (application is null
            || !TryLoad(contentLink, language, out IContent content)
            || !CanRead(content, context.Principal))
        {
            return null;
        }

        return new ChatReadableContent(content, application);
    }

    /// <summary>
    /// Returns the resolved site only when the content currently belongs to the agent's CMS site.
    /// </summary>
    public async Task<UnifiedApplication?> FindCurrentSiteAsync(
        ChatToolExecutionContext context,
        ContentReference reference,
        CancellationToken cancellationToken)
    {
        // Hands the resolver a versionless reference, so callers may pass a versioned reference.
        UnifiedApplication application = await _applicationResolver.GetByContentAsync(
            reference.ToReferenceWithoutVersion(),
            cancellationToken: cancellationToken);

        // When the resolver finds no site, the result is null either way. A site whose Id differs
        // from the agent's site also gives null.
        return application?.Id == context.SiteDefinitionId ? application : null;
    }

    public bool CanRead(IContent content, ClaimsPrincipal principal)
    {
        return HasAccess(content, principal, AccessLevel.Read);
    }

    public bool HasAccess(IContent content, ClaimsPrincipal principal, AccessLevel level)
    {
        return _contentAccessEvaluator.HasAccess(content, principal, level);
    }

    /// <summary>
    /// Runs the same language load and Read check as FindReadableAsync but skips the site check.
    /// </summary>
    public bool CanReadInLanguage(
        ContentReference reference,
        string? language,
        ClaimsPrincipal principal)
    {
        return TryLoad(reference.ToReferenceWithoutVersion(), language, out IContent content)
            && CanRead(content, principal);
    }

    /// <summary>
    /// Content that is not localizable always passes. Localized content passes only when its
    /// language name equals the requested one regardless of case: "sv-SE" matches "SV-se" but not
    /// "sv".
    /// </summary>
    internal static bool IsInLanguage(object content, string? language)
    {
        return content is not ILocalizable localizable
            || string.Equals(
                localizable.Language.Name,
                language,
                StringComparison.OrdinalIgnoreCase);
    }

    private bool TryLoad(
        ContentReference contentLink,
        string? language,
        out IContent content)
    {
        // The loader is asked for the requested language, and the result is also checked with
        // IsInLanguage. Content returned in any other language makes TryLoad return false.
        return _contentLoader.TryGet(contentLink, new LanguageSelector(language), out content)
            && IsInLanguage(content, language);
    }
}

internal sealed record ChatReadableContent(
    IContent Content,
    UnifiedApplication Application)
{
    /// <summary>
    /// Content that is not localizable reports an empty string rather than null.
    /// </summary>
    public string? Language => Content is ILocalizable localizable
        ? localizable.Language.Name
        : string.Empty;
}
