/*
 * Chooses the AI service base URL, using the integration host only for exactly "Integration" and
 * the production host otherwise.
 */
namespace Dorvatix.CMS.AiAssistant;
public class ApiServiceUrlResolver
{
    public string GetApiServiceUrl(string environmentName)
    {
        // The static string.Equals is ordinal and case-sensitive, so "integration" or null falls
        // through to the production host.
        return string.Equals(environmentName, "Integration")
            ? "https://integration.aiassistantservice.example"
            : "https://aiassistantservice.example";
    }
}
