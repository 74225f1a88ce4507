/*
 * Declares an internal call that runs several assessment types against one page context and
 * returns a read-only map from assessment type to scan result.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

internal interface IAssessmentPageScannerClient
{
    Task<IReadOnlyDictionary<AssessmentType, AssessmentPageScanResult>> ScanAsync(
        IReadOnlyCollection<AssessmentType> assessmentTypes,
        AssessmentPageScanContext context,
        CancellationToken cancellationToken = default);
}
