/*
 * A user id is required only under OAuth, and only when none is given.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google;

internal static class GoogleUserIdHelper
{
    public static bool IsRequired(bool useOAuth, string? userId)
    {
        return useOAuth && string.IsNullOrWhiteSpace(userId);
    }
}
