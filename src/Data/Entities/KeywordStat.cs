/*
 * Search statistics for one keyword of a site on one metric date. The metrics are nullable
 * doubles, and DataState holds an integer state code.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class KeywordStat : BaseEntity
{
    public const string TableName = "tblDorvatixAiKeywordStat";

    public Guid SiteDefinitionId { get; set; }
    public string Keyword { get; set; } = string.Empty;
    public double? Impressions { get; set; }
    public double? Clicks { get; set; }
    public double? Ctr { get; set; }
    public double? Position { get; set; }
    public DateTime MetricDate { get; set; }
    public int DataState { get; set; }
}
