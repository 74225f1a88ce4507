/*
 * Environment name constants; Integration equals the literal that ApiServiceUrlResolver checks
 * for.
 */
namespace Dorvatix.CMS.AiAssistant;
internal class EnvironmentNames
{
    public static readonly string Development = "Development";
    public static readonly string Integration = "Integration";
    public static readonly string Staging = "Staging";
    public static readonly string Production = "Production";
}
