/*
 * Describes the result of a page metadata lookup. It holds a status that defaults to "success",
 * optional error and message text, warnings, and the page's identity, language, public URL,
 * publish window, audit fields, and parent and breadcrumb. The nested parts stay null unless they
 * are filled in.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageMetadata;

internal sealed class PageMetadataChatResult
{
    public string Status { get; init; } = "success";
    public PageMetadataPage? Page { get; init; }
    public string? Error { get; init; }
    public string? Message { get; init; }
    /// <summary>
    /// Defaults to an empty array rather than null.
    /// </summary>
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
}

internal sealed class PageMetadataPage
{
    public int ContentId { get; init; }
    public Guid ContentGuid { get; init; }
    public string CmsName { get; init; } = string.Empty;
    public string ContentType { get; init; } = string.Empty;
    public string Language { get; init; } = string.Empty;
    public string? PublicUrl { get; init; }
    public PageMetadataVersion? Version { get; init; }
    public PageMetadataAudit? Audit { get; init; }
    public PageMetadataHierarchy? Hierarchy { get; init; }
}

internal sealed class PageMetadataVersion
{
    public string Status { get; init; } = string.Empty;
    /// <summary>
    /// Both publish dates are nullable, so an open-ended publish window is shown as null.
    /// </summary>
    public DateTime? StartPublish { get; init; }
    public DateTime? StopPublish { get; init; }
}

internal sealed class PageMetadataAudit
{
    public DateTime? Created { get; init; }
    public string? CreatedBy { get; init; }
    public DateTime? Changed { get; init; }
    public string? ChangedBy { get; init; }
    public DateTime? Saved { get; init; }
}

internal sealed class PageMetadataHierarchy
{
    public PageMetadataAncestor? Parent { get; init; }
    /// <summary>
    /// The breadcrumb holds names only. Only the parent entry carries a content ID.
    /// </summary>
    public IReadOnlyList<string> Breadcrumb { get; init; } = Array.Empty<string>();
}

internal sealed class PageMetadataAncestor
{
    public int ContentId { get; init; }
    public string Name { get; init; } = string.Empty;
}
