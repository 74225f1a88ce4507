/*
 * Response type that wraps the keyword-positions model in the general result envelope.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetKeywordPositionsResponse : ResultDataResponse<KeywordPositionsModel>;
