/*
 * Status response: a ResultDataResponse of ScanSiteStatus with no added members.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

public class GetSiteScannerStatusesResponse : ResultDataResponse<ScanSiteStatus>
{
}
