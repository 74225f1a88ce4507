/*
 * Wraps GetConfigurationModel in the shared result-data response shape that the controller
 * returns.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Configurations;

public class GetConfigurationResponse : ResultDataResponse<GetConfigurationModel>
{
}
