/*
 * Requests a URL and returns only its content headers, after the response headers arrive and the
 * status passes EnsureSuccessStatusCode, which throws on a non-success status. Automatic
 * decompression is turned off, so the headers describe the encoding exactly as the server sent it.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Pages
{
    public class PageHeadersRetriever
    {
        public async Task<HttpContentHeaders> GetContentHeadersAsync(string url)
        {
            using var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.None,
            };

            using var client = new HttpClient(handler);
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Advertising several encodings lets the server choose a compression, which the
            // returned Content-Encoding header then reports.
            request.Headers.Add("Accept-Encoding", "br, gzip, zstd, deflate");
            request.Headers.Add("User-Agent", "Mozilla/5.0 (compatible; AiAssistantSeoScanner/1.0)");

            using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            return response.Content.Headers;
        }
    }
}
