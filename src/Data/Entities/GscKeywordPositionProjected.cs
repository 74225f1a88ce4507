/*
 * A keyword's position on one date, keyed by GscKeywordId.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class GscKeywordPositionProjected
{
    public Guid GscKeywordId { get; set; }
    public DateTime Date { get; set; }
    public decimal Position { get; set; }
}
