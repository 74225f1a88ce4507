/*
 * An assembly-internal client that sends one HTTP method and path to the analyzer; the payload,
 * options and cancellation token are all optional.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Services;

internal interface IAnalyzerApiClient
{
    Task<AnalyzerResponse> SendAsync(
        HttpMethod method,
        string path,
        object payload = null,
        AnalyzerRequestOptions requestOptions = null,
        CancellationToken cancellationToken = default);
}
