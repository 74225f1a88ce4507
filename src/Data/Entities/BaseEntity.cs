/*
 * Base for stored rows; every subclass gets a Guid Id as its identifier.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class BaseEntity
{
    public Guid Id { get; set; }
}
