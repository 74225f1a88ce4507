/*
 * Pairs the live overview, trend and breakdown models with ResultDataResponse, giving each live
 * endpoint its own typed response.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public class GetPageGa4LiveOverviewResponse : ResultDataResponse<PageGa4LiveOverviewModel>;

public class GetPageGa4LiveTrendResponse : ResultDataResponse<PageGa4LiveTrendModel>;

public class GetPageGa4LiveBreakdownResponse : ResultDataResponse<PageGa4LiveBreakdownModel>;
