/*
 * Result contract that exposes a success flag, a message and an untyped payload.
 */
namespace Dorvatix.CMS.AiAssistant;

public interface IResult
{
    bool IsSuccess { get; }
    string Message { get; }
    object GetData();
}
