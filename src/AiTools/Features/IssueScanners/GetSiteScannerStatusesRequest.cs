/*
 * Query parameters for a status lookup: an optional site id and a profile category.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

public class GetSiteScannerStatusesRequest
{
    public Guid? SiteDefinitionId { get; set; }
    public SiteProfileCategory Category { get; set; }
}
