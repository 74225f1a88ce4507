/*
 * Response type of the site listing, holding GoogleSiteModel items.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;

public class ListGoogleSitesResponse : ListResponse<GoogleSiteModel>;
