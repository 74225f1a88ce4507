/*
 * Wraps a list of SiteMappingModel rows as the response Data.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public class ListSiteMappingsResponse : ListResponse<SiteMappingModel>;
