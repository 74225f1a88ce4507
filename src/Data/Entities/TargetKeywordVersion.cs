/*
 * Score of one target keyword for one content version; the score is nullable.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class TargetKeywordVersion : BaseEntity
{
    public const string TableName = "tblDorvatixAiTargetKeywordVersion";

    public Guid TargetKeywordId { get; set; }
    public int VersionId { get; set; }
    public int? Score { get; set; }
}
