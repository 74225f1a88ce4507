/*
 * Looks up page scanners. GetScanners returns a collection for one assessment type, so several
 * scanners may share a type, and All exposes the full collection.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

public interface IAssessmentPageScannerRegistry
{
    IReadOnlyCollection<IAssessmentPageScanner> GetScanners(AssessmentType assessmentType);
    IReadOnlyCollection<IAssessmentPageScanner> All { get; }
}
