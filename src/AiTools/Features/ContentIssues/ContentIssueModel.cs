/*
 * Flat record sent to the editor UI for one content issue, filled in step by step by the mapper.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public record ContentIssueModel
{
    public Guid Id { get; set; }

    public virtual string SuggestedText { get; set; }

    public int Status { get; set; }

    public Guid SiteProfileId { get; set; }

    public string CurrentText { get; set; }

    public string Name { get; set; }

    public string Url { get; set; }

    public string ContentEditorialUrl { get; set; }

    public string OwnerContentEditorialUrl { get; set; }

    // The message that is shown in the UI.
    public string Message { get; set; }

    /// <summary>
    /// Holds a ContentIssueMessageSeverity value as an int; the mapper casts overrides and warnings
    /// into it.
    /// </summary>
    public int? MessageSeverity { get; set; }

    public int? GenerationType { get; set; }

    // Language the suggestion was translated from.
    public string TranslatedFromLanguage { get; set; }

    // Resolved display name for TranslatedFromLanguage.
    public string TranslatedFromLanguageName { get; set; }

    // The source text the suggestion was translated from.
    public string TranslatedFromText { get; set; }

    /// <summary>
    /// Stays false when the mapper stops before the permission check, e.g. when the owner content
    /// isn't found.
    /// </summary>
    public bool HasPublishPermission { get; set; }

    public string ProviderName { get; set; }
}
