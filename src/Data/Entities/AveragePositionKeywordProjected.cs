/*
 * A keyword's average position, keyed by GscKeywordId.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class AveragePositionKeywordProjected
{
    public Guid GscKeywordId { get; set; }
    public decimal AveragePosition { get; set; }
}
