/*
 * Items holds a collection of analyzer assessment items, empty by default, and TotalCount carries
 * a separate count.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;

internal sealed class PagedAnalyzerAssessmentResult
{
    public long TotalCount { get; init; }
    public IReadOnlyCollection<AnalyzerAssessmentListItem> Items { get; init; } = [];
}
