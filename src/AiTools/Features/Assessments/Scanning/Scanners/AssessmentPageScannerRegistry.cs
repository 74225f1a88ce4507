/*
 * Holds every registered page scanner and finds them by assessment type, checking once at
 * construction that no type has two scanners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

internal sealed class AssessmentPageScannerRegistry : IAssessmentPageScannerRegistry
{
    private readonly IReadOnlyCollection<IAssessmentPageScanner> _scanners;

    public AssessmentPageScannerRegistry(IEnumerable<IAssessmentPageScanner> scanners)
    {
        _scanners = CreateAndValidate(scanners);
    }

    public IReadOnlyCollection<IAssessmentPageScanner> All => _scanners;

    /// <summary>
    /// Returns a new array on each call; it is empty when no scanner handles the type, and given
    /// the construction check it holds at most one scanner.
    /// </summary>
    public IReadOnlyCollection<IAssessmentPageScanner> GetScanners(AssessmentType assessmentType)
    {
        return _scanners
            .Where(scanner => scanner.AssessmentType == assessmentType)
            .ToArray();
    }

    private static IReadOnlyCollection<IAssessmentPageScanner> CreateAndValidate(
        IEnumerable<IAssessmentPageScanner> scanners)
    {
        var scannerArray = scanners.ToArray();
        // Only the first duplicated type found is named in the exception, and the whole registry
        // fails to construct.
        var duplicateType = scannerArray
            .GroupBy(scanner => scanner.AssessmentType)
            .FirstOrDefault(group => group.Count() > 1);

        if (duplicateType is not null)
        {
            var scanner = duplicateType.First();
            throw new InvalidOperationException($"More than one page scanner is registered for assessment type {scanner.AssessmentType}.");
        }

        return scannerArray;
    }
}
