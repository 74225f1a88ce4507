/*
 * Holds the resolved editor address.
 */
namespace Dorvatix.CMS.AiAssistant.Infrastructure;

public class OptimizelyUrl
{
    public string EditUrl { get; set; } = string.Empty;
}
