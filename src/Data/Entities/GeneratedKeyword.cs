/*
 * A keyword generated for an audited page, with how often it occurs against its target count, its
 * placement and role codes, and its display order.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class GeneratedKeyword : BaseEntity
{
    public const string TableName = "tblDorvatixAiGeneratedKeyword";

    public Guid AuditPageId { get; set; }
    public string Keyword { get; set; } = string.Empty;
    public int ActualCount { get; set; }
    public int TargetCount { get; set; }
    public int KeywordPlacement { get; set; }
    public int KeywordRole { get; set; }
    public int SortOrder { get; set; }
}
