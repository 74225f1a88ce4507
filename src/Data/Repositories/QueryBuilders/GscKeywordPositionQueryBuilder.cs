/*
 * Declares the contract for reading position series for a set of keywords of a site mapping over a
 * date span.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal abstract class GscKeywordPositionQueryBuilder
{
    public abstract (string SqlQueryString, Dictionary<string, object> Parameters)
        Build(Guid siteMappingId, IEnumerable<Guid> gscKeywordIds, DateTime fromDate, DateTime toDate);
}
