/*
 * Collection count rule needing at least one item, with no upper bound.
 */
namespace Dorvatix.CMS.AiAssistant.Attributes;

public class CollectionNotEmptyAttribute : CollectionCountAttribute
{
    public CollectionNotEmptyAttribute() : base(1) { }
}
