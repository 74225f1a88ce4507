/*
 * Wraps an Analyzer HTTP result as a status code and body text, treating 200–299 as success and
 * otherwise throwing with at most the first 500 body characters.
 */
using System.Net;

namespace Dorvatix.CMS.AiAssistant.Services;

internal sealed record AnalyzerResponse(HttpStatusCode StatusCode, string Body)
{
    public bool IsSuccessStatusCode => (int)StatusCode is >= 200 and <= 299;

    public void EnsureSuccessStatusCode()
    {
        if (IsSuccessStatusCode)
        {
            return;
        }

        var error = string.IsNullOrWhiteSpace(Body)
            ? "The Analyzer returned no error details."
            : Body.Length <= 500 ? Body : Body[..500];
        throw new System.Net.Http.HttpRequestException(
            $"Analyzer returned HTTP {(int)StatusCode}: {error}");
    }
}
