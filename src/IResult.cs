/*
 * Untyped view of an operation result: a success flag, a message and the data as object.
 */
namespace Dorvatix.CMS.AiAssistant;

public interface IResult
{
    bool IsSuccess { get; }
    string Message { get; }
    object GetData();
}
