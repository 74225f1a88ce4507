/*
 * A response that carries one result object.
 */
namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public class ResultDataResponse<T> : ApiResponse
{
    public T? Data { get; set; }

    public string? ErrorCode { get; set; }
}
