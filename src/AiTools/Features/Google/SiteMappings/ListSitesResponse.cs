/*
 * Wraps the SiteModel rows that ListSitesAsync returns as Data.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public class ListSitesResponse : ListResponse<SiteModel>;
