/*
 * Stores one content problem found on a CMS item, with the suggested replacement text and, for
 * translations, the source language and text. An issue belongs to an owner item and may point at a
 * separate target item. The helper methods rebuild EPiServer content references from these integer
 * ids plus ProviderName. SiteProfile and ContentKey are not mapped, so loading code must fill
 * them.
 */
using EPiServer.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class ContentIssue : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsContentIssue";

    /// <summary>
    /// Column names for SQL text, each equal to its property name.
    /// </summary>
    public static class Columns
    {
        public const string Id = nameof(ContentIssue.Id);
        public const string ContentIssueType = nameof(ContentIssue.ContentIssueType);
    }

    public string SourceContent { get; set; }

    public int OwnerContentId { get; set; }

    /// <summary>
    /// Null means the issue applies to the owner item itself; GetEffectiveTargetContentId resolves
    /// this.
    /// </summary>
    public int? TargetContentId { get; set; }

    /// <summary>
    /// ContentType.Guid
    /// </summary>
    public Guid ContentTypeGuid { get; set; }

    public string TargetPropertyName { get; set; }

    public string SourcePropertyName { get; set; } = string.Empty;

    /// <summary>
    /// Text we suggest to use instead.
    /// </summary>
    public string SuggestedText { get; set; }

    /// <summary>
    /// Generation provenance for suggestions.
    /// </summary>
    public int? GenerationType { get; set; }

    /// <summary>
    /// Source language used to create the translation.
    /// </summary>
    public string TranslatedFromLanguage { get; set; }

    /// <summary>
    /// Source text used to create the translation.
    /// </summary>
    public string TranslatedFromText { get; set; }

    public int Status { get; set; } = 0;
    public string OwnerContentLanguage { get; set; } = string.Empty;
    public string MainLanguage { get; set; } = string.Empty;
    public Guid SiteProfileId { get; set; }

    public string Message { get; set; }
    public int? MessageSeverity { get; set; }
    public int ContentIssueType { get; set; }

    public int SourcePropertyCombinationType { get; set; }
    public string ProviderName { get; set; }

    /// <summary>
    /// Not mapped to columns; these stay null after loading until code sets them.
    /// </summary>
    [NotMapped] public SiteProfile SiteProfile { get; set; }
    [NotMapped] public string ContentKey { get; set; }

    public ContentReference GetOwnerContentReference()
    {
        // ProviderName is copied so items from a non-default content provider resolve to the right
        // reference.
        return new(OwnerContentId) {ProviderName = ProviderName};
    }

    /// <summary>
    /// Explicit target if set, otherwise the owner page.
    /// </summary>
    public int GetEffectiveTargetContentId() => TargetContentId ?? OwnerContentId;

    /// <summary>
    /// Same as <see cref="TargetContentId"/> when set, otherwise owner – use for write / navigate-to-field scenarios (links, related items, etc.).
    /// </summary>
    public ContentReference GetTargetContentReference()
    {
        // Example: TargetContentId null and OwnerContentId 42 gives reference 42; TargetContentId
        // 7 gives reference 7.
        return new(GetEffectiveTargetContentId()) {ProviderName = ProviderName};
    }

    public override string ToString()
    {
        // Prints only the owner reference, so two issues on the same item print the same.
        return $"{GetOwnerContentReference()}";
    }
}
