/*
 * Search statistics for one keyword on one page of a site on one metric date. The page is
 * identified by content id, URL and nullable language. The metrics are nullable, and DataState
 * holds an integer state code.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class PageKeywordStat : BaseEntity
{
    public const string TableName = "tblDorvatixAiPageKeywordStat";

    public Guid SiteDefinitionId { get; set; }
    public int ContentId { get; set; }
    public string Url { get; set; } = string.Empty;
    public string Language { get; set; }
    public string Keyword { get; set; } = string.Empty;
    public double? Impressions { get; set; }
    public double? Clicks { get; set; }
    public double? Ctr { get; set; }
    public double? Position { get; set; }
    public DateTime MetricDate { get; set; }
    public int DataState { get; set; }
}
