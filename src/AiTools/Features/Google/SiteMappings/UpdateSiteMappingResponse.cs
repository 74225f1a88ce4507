/*
 * Wraps SiteMappingModel rows as Data for an update response.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public class UpdateSiteMappingResponse : ListResponse<SiteMappingModel>;
