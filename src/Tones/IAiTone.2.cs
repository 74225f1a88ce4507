/*
 * Tone option contract, sorted ascending by Order and labelled by Name.
 */
namespace Dorvatix.CMS.AiAssistant.Tones;

public interface IAiTone
{
    string Name { get; }
    int Order { get; }
}
