/*
 * Holds the parameters for a Google OAuth2 authorization request. ClientId and RedirectUri default
 * to empty. The other properties default to the code response type, offline access, a consent
 * prompt and a space-separated list of scopes.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Configuration;

public class GoogleOAuth2ConfigurationModel
{
    public string ClientId { get; set; } = string.Empty;
    public string RedirectUri { get; set; } = string.Empty;
    public string ResponseType { get; set; } = "code";
    public string Scope { get; set; } = "https://www.googleapis.com/auth/analytics.readonly " +
        "https://www.googleapis.com/auth/webmasters.readonly " +
        "https://www.googleapis.com/auth/userinfo.email " +
        "https://www.googleapis.com/auth/userinfo.profile " +
        "openid " +
        "https://www.googleapis.com/auth/analytics.edit";
    public string AccessType { get; set; } = "offline";
    public string Prompt { get; set; } = "consent";
}
