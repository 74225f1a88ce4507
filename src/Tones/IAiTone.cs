/*
 * A tone option given by Name with an Order number.
 */
namespace Dorvatix.CMS.AiAssistant.Tones;

public interface IAiTone
{
    string Name { get; }
    int Order { get; }
}
