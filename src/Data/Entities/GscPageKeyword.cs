namespace Dorvatix.CMS.AiAssistant.Data.Entities;

/// <summary>
/// One day's clicks, impressions and optional position for a page; a null GscKeywordId means the
/// row has no keyword linked.
/// </summary>
public class GscPageKeyword : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsGscPageKeyword";

    public int Impressions { get; set; }
    public int Clicks { get; set; }
    public decimal? Position { get; set; }
    public DateTime Date { get; set; }
    public Guid GscPageId { get; set; }
    public Guid? GscKeywordId { get; set; }
}
