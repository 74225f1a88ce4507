/*
 * One service account's client email and private key, both empty by default.
 */
namespace Dorvatix.CMS.AiAssistant.Configuration;

public class GoogleServiceAccountOptions
{
    public string ClientEmail { get; set; } = string.Empty;
    public string PrivateKey { get; set; } = string.Empty;
}
