using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

/// <summary>
/// Wraps SiteMappingModel rows as Data for a disconnect response.
/// </summary>
public class DisconnectSiteMappingResponse : ListResponse<SiteMappingModel>;
