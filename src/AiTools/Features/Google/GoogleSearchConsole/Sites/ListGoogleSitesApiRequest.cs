/*
 * Carries the id of the user whose sites are requested; the id is fixed when the object is
 * constructed.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Integration.AiService;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;

public class ListGoogleSitesApiRequest
{
    public ListGoogleSitesApiRequest(string userId)
    {
        UserId = userId;
    }

    public string UserId { get; }
}
