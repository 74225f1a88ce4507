/*
 * One language of one CMS site, with a main-language flag, last scan time, category and counts of
 * items and issue pages. ToString prints the language, a dash, then the site definition Guid.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class SiteProfile : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsSiteProfile";

    /// <summary>
    /// Column names for SQL text, each equal to its property name.
    /// </summary>
    public static class Columns
    {
        public const string Id = nameof(SiteProfile.Id);
        public const string SiteDefinitionId = nameof(SiteProfile.SiteDefinitionId);
    }

    public Guid SiteDefinitionId { get; set; }
    public string Language { get; set; } = string.Empty;
    public bool IsMainLanguage { get; set; }
    public DateTimeOffset? LastScanned { get; set; }
    public int Category { get; set; }
    public int TotalItems { get; set; } = 0;

    public int TotalIssuePages { get; set; } = 0;

    public override string ToString()
    {
        return $"{Language}-{SiteDefinitionId}";
    }
}
