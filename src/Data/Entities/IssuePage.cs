/*
 * A CMS item in one language that carries audit issues, tied to a site profile.
 * GetContentReference rebuilds the EPiServer reference from the stored id and provider name.
 */
using EPiServer.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class IssuePage : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsIssuePage";

    /// <summary>
    /// Column names for SQL text, each equal to its property name.
    /// </summary>
    public static class Columns
    {
        public const string Id = nameof(IssuePage.Id);
        public const string ContentReferenceId = nameof(IssuePage.ContentReferenceId);
        public const string Language = nameof(IssuePage.Language);
        public const string PageName = nameof(IssuePage.PageName);
        public const string ProviderName = nameof(IssuePage.ProviderName);
        public const string SiteProfileId = nameof(IssuePage.SiteProfileId);
    }

    public int ContentReferenceId { get; set; }
    public string Language { get; set; } = string.Empty;
    public string PageName { get; set; } = string.Empty;
    public Guid SiteProfileId { get; set; }
    /// <summary>
    /// SiteProfile and PageKey are not stored, so they stay unset until loading code fills them.
    /// </summary>
    [NotMapped] public SiteProfile SiteProfile { get; set; }
    public string ProviderName { get; set; }
    [NotMapped] public string PageKey { get; set; }

    public ContentReference GetContentReference()
    {
        return new(ContentReferenceId) {ProviderName = ProviderName};
    }

    public override string ToString()
    {
        // Language is appended so rows for the same item in different languages print differently.
        return $"{GetContentReference()} {Language}";
    }
}
