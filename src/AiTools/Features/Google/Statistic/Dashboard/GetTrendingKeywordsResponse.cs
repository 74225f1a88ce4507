/*
 * Response type that wraps the trending-keywords payload in the general result envelope.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetTrendingKeywordsResponse : ResultDataResponse<TopTrendingKeywords>;
