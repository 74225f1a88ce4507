/*
 * Declares an internal call that returns one page of latest assessments for a set of scopes and a
 * single assessment type, with free-text search, a sort column and direction, and paging.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;

internal interface IPagedAnalyzerAssessmentClient
{
    /// <summary>
    /// page and itemsPerPage are plain ints with no range stated here.
    /// siteNameMatchSiteDefinitionIds and siteNameOrderSiteDefinitionIds are passed independently
    /// of each other.
    /// </summary>
    Task<PagedAnalyzerAssessmentResult> ListLatestPageAsync(
        IEnumerable<AnalyzerPageScope> scopes,
        AssessmentType assessmentType,
        string searchText,
        string sortBy,
        bool sortDesc,
        int page,
        int itemsPerPage,
        IEnumerable<Guid> siteNameMatchSiteDefinitionIds,
        IEnumerable<Guid> siteNameOrderSiteDefinitionIds,
        CancellationToken cancellationToken = default);
}
