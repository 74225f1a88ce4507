/*
 * Client result type whose payload is the list of sites found.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Integration.AiService;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;

public class ListGoogleSitesApiResponse : ApiClientResult<List<GoogleSiteModel>>;
