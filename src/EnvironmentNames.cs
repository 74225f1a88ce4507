/*
 * Environment name strings. IsIntegration trims and ignores case, so " integration " matches and
 * null returns false.
 */
namespace Dorvatix.CMS.AiAssistant;

internal class EnvironmentNames
{
    public static readonly string Development = "Development";
    public static readonly string Integration = "Integration";
    public static readonly string Staging = "Staging";
    public static readonly string Production = "Production";

    public static bool IsIntegration(string value)
    {
        return string.Equals(value?.Trim(), Integration, System.StringComparison.OrdinalIgnoreCase);
    }
}
