/*
 * One page scanner: it states the single AssessmentType it serves and scans one page context into
 * a result, with optional cancellation.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

public interface IAssessmentPageScanner
{
    AssessmentType AssessmentType { get; }
    Task<AssessmentPageScanResult> ScanAsync(AssessmentPageScanContext context, CancellationToken cancellationToken = default);
}
