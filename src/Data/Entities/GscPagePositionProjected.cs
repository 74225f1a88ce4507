/*
 * A page's position on one date, keyed by GscPageId.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class GscPagePositionProjected
{
    public Guid GscPageId { get; set; }
    public DateTime Date { get; set; }
    public decimal Position { get; set; }
}
