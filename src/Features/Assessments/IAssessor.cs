/*
 * Runs assessment for a context either sequentially or in parallel. It returns a double alongside
 * results grouped first by category, then by Guid, into lists of results.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public interface IAssessor<in TAssessmentContext> where TAssessmentContext : IAssessmentContext
{
    Task<(double totalScore, Dictionary<AssessmentCategory, Dictionary<Guid, List<AssessmentResult>>> results)> AssessAsync(TAssessmentContext context, CancellationToken cancellationToken);
    Task<(double totalScore, Dictionary<AssessmentCategory, Dictionary<Guid, List<AssessmentResult>>> results)> AssessInParallelAsync(TAssessmentContext context, CancellationToken cancellationToken);
}
