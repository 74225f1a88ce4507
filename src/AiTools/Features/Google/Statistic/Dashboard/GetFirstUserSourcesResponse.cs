/*
 * Response type that wraps the first-user-sources model in the Google Analytics result envelope.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetFirstUserSourcesResponse : GoogleAnalyticsResultDataResponse<FirstUserSourcesModel>;
