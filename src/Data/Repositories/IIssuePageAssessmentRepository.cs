/*
 * Declares data access for per-page assessment records: lookups by one page id, by a batch of ids
 * or by site profile, plus recording scan times for many content items in one call. Update and
 * insert are redeclared with new, hiding the IRepository versions, so implementers must provide
 * both and callers typed as the base interface reach the base members.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories
{
    internal interface IIssuePageAssessmentRepository : IRepository<IssuePageAssessment>
    {
        Task<IssuePageAssessment> GetByIssuePageIdAsync(Guid issuePageId, CancellationToken cancellationToken = default);

        Task<List<IssuePageAssessment>> GetByIssuePageIdsAsync(IEnumerable<Guid> issuePageIds, CancellationToken cancellationToken = default);

        Task<List<IssuePageAssessment>> GetBySiteProfileAsync(Guid siteProfileId, CancellationToken cancellationToken = default);

        Task SaveScannedAsync(
            Guid siteProfileId,
            IEnumerable<ContentReference> contentReferences,
            AssessmentType assessmentType,
            DateTimeOffset scanned,
            CancellationToken cancellationToken = default);

        new Task<int> UpdateByIdAsync(IssuePageAssessment entity, DbTransaction transaction = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike UpdateByIdAsync, the transaction has no default here and must always be passed,
        /// even as null.
        /// </summary>
        new Task<Guid> InsertAsync(
            IssuePageAssessment entity,
            bool autoGenerateId,
            DbTransaction transaction,
            CancellationToken cancellationToken = default);
    }
}
