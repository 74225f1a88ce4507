/*
 * Declares the contract for reading the keyword positions of one page over a date span, returning
 * the SQL and its parameters.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal abstract class GscKeywordPositionByPageQueryBuilder
{
    public abstract (string QueryString, Dictionary<string, object> Parameters) Build(
        Guid siteMappingId,
        Guid gscPageId,
        DateTime fromDate,
        DateTime toDate);
}
