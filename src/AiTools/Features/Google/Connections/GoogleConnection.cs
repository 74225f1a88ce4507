/*
 * A Google account a CMS user connected through OAuth: the tokens Google issued for it and the
 * account email. The access token is replaced in place when it is refreshed.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;

public class GoogleConnection
{
    public Guid Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public DateTimeOffset? ExpiresAt { get; set; }
}
