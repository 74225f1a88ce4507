/*
 * Response wrapping TopTrendingPages in the shared result-data envelope type.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetTopTrendingPagesResponse : ResultDataResponse<TopTrendingPages>;
