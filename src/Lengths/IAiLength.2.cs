/*
 * Length option contract, sorted ascending by Order and labelled by Name.
 */
namespace Dorvatix.CMS.AiAssistant.Lengths;

public interface IAiLength
{
    string Name { get; }
    int Order { get; }
}
