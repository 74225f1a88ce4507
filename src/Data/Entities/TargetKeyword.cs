/*
 * A keyword chosen for an audited page, with its display order and a one-byte priority.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class TargetKeyword : BaseEntity
{
    public const string TableName = "tblDorvatixAiTargetKeyword";

    public Guid AuditPageId { get; set; }
    public string Keyword { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public byte Priority { get; set; }
}
