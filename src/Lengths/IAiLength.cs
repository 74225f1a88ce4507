/*
 * A length option the assistant offers, given by Name with an Order number.
 */
namespace Dorvatix.CMS.AiAssistant.Lengths;

public interface IAiLength
{
    string Name { get; }
    int Order { get; }
}
