/*
 * Join row linking one content issue to one issue page. Resolution is stored on the link itself,
 * so the same issue can be resolved on one page while still open on another.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class IssuePageContentIssue : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsIssuePageContentIssue";

    /// <summary>
    /// Column names for SQL text, each equal to its property name.
    /// </summary>
    public static class Columns
    {
        public const string IssuePageId = nameof(IssuePageContentIssue.IssuePageId);
    }

    public Guid ContentIssueId { get; set; }
    public Guid IssuePageId { get; set; }
    public bool IsResolved { get; set; }
    /// <summary>
    /// These navigation and key fields are not mapped; they stay null until code attaches the
    /// loaded issue, page and keys.
    /// </summary>
    [NotMapped] public ContentIssue ContentIssue { get; set; }
    [NotMapped] public IssuePage IssuePage { get; set; }
    [NotMapped] public string PageKey { get; set; }
    [NotMapped] public string ContentKey { get; set; }

    public override string ToString()
    {
        return $"IssuePageId: {IssuePageId} - ContentIssueId {ContentIssueId}";
    }
}
