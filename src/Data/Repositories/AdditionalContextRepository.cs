/*
 * Stores additional context records in their own table and answers name-uniqueness checks through
 * the base AnyAsync with a WHERE filter and named parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class AdditionalContextRepository : Repository<AdditionalContext>, IAdditionalContextRepository
{
    public AdditionalContextRepository(IDbExecutor dbExecutor)
        : base(dbExecutor)
    {
    }

    public override string TableName => "tblDorvatixAiToolsAdditionalContexts";

    public Task<bool> AnyNameAsync(string name, Guid? id = null)
    {
        var filter = new StringBuilder("WHERE Name = @Name");
        var parameters = new Dictionary<string, object>
        {
            ["Name"] = name
        };

        // With an Id, that record is left out, so an edit that keeps its current name is not
        // counted as a duplicate. Without an Id, any row with the name counts.
        if (id != null)
        {
            filter.AppendLine(" AND Id != @Id");
            parameters["Id"] = id;
        }

        return AnyAsync(filter.ToString(), parameters);
    }
}
