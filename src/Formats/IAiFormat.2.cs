/*
 * Format option contract, sorted ascending by Order and labelled by Name.
 */
namespace Dorvatix.CMS.AiAssistant.Formats;

public interface IAiFormat
{
    string Name { get; }
    int Order { get; }
}
