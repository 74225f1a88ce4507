/*
 * A response that carries a list of results.
 */
namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public class ListResponse<T> : ApiResponse
{
    public IEnumerable<T>? Data { get; set; }
}
