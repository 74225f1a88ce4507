/*
 * Response to a scan request: a ResultDataResponse of ScanIssuesModel with nothing added.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

public class ScanIssuesResponse : ResultDataResponse<ScanIssuesModel>
{
}
