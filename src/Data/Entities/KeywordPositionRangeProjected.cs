/*
 * A keyword's average position within one FromDate to ToDate range.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class KeywordPositionRangeProjected
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public Guid GscKeywordId { get; set; }
    public decimal AvgPosition { get; set; }
}
