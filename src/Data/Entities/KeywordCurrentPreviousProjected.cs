/*
 * A keyword's average position now and in the previous period; either value may be null.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class KeywordCurrentPreviousProjected
{
    public Guid GscKeywordId { get; set; }
    public decimal? CurrentAvgPosition { get; set; }
    public decimal? PreviousAvgPosition { get; set; }
}
