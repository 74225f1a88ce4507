/*
 * Azure OpenAI connection settings with four required strings, from which three computed
 * properties build the parts of a request URL.
 */
using System.Net;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.Configuration;

public class AzureOpenAiOptions
{
    private const string _openAiSegment = "openai";
    private const string _deploymentsSegment = "deployments";

    [Required]
    public string AzureResourceName { [return: NotNull] get; set; }

    [Required]
    public string AzureDeploymentId { [return: NotNull] get; set; }

    [Required]
    public string ApiVersion { [return: NotNull] get; set; }

    [Required]
    public string ApiKey { [return: NotNull] get; set; }

    /// <summary>
    /// Derived from AzureResourceName unless set (e.g. to a local stand-in).
    /// </summary>
    public string ApiBaseUrl
    {
        get
        {
            return string.IsNullOrWhiteSpace(field) ? "https://" + AzureResourceName + ".openai.azure.com/" : field;
        }
        set => field = value;
    }

    public string ApiPrefix
    {
        get
        {
            // Only the deployment id is URL-encoded here; for example, a deployment id of "a b"
            // yields openai/deployments/a+b.
            return $"{_openAiSegment}/{_deploymentsSegment}/{WebUtility.UrlEncode(AzureDeploymentId)}";
        }
    }

    public string ApiVersionQueryString
    {
        get
        {
            // ApiVersion goes into the query string as is, with no encoding.
            return $"api-version={ApiVersion}";
        }
    }
}
