/*
 * An AI format described by a name and an integer order.
 */
namespace Dorvatix.CMS.AiAssistant.Formats;

public interface IAiFormat
{
    string Name { get; }
    int Order { get; }
}
