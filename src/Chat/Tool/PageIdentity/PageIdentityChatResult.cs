/*
 * The identity of the page attached to the chat: status "success" with the page's reference,
 * language, name and public URL, or another status with an error code.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageIdentity;

internal sealed class PageIdentityChatResult
{
    public string Status { get; init; } = "success";
    public string? Error { get; init; }
    public ContentReference? ContentReference { get; init; }
    public Guid ContentGuid { get; init; }
    public string Language { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? PublicUrl { get; init; }
    public string Source { get; init; } = PageIdentityChatConstants.Sources.Cms;
}
