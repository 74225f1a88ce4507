/*
 * Declares the contract for building a per-range keyword count query for a site mapping,
 * optionally limited to one page, returning the SQL and its parameters.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal abstract class GscKeywordCountQueryBuilder
{
    public abstract (string SqlQueryString, Dictionary<string, object> Parameters) Build(
        Guid siteMappingId,
        Guid? gscPageId,
        List<DateRange> ranges);
}
