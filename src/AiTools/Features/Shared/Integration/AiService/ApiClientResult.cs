/*
 * Wraps a payload with a success flag, true by default, and an optional message.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Integration.AiService
{
    public class ApiClientResult<T>
    {
        public T? Data { get; set; }
        public bool IsSuccess { get; set; } = true;
        public string? Message { get; set; }
    }
}
