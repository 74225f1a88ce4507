/*
 * Repository for AdditionalContext that adds a name existence check, optionally given an id.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

public interface IAdditionalContextRepository : IRepository<AdditionalContext>
{
    Task<bool> AnyNameAsync(string name, Guid? id = null);
}
