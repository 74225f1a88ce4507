/*
 * Loads the extra context for an instruction and language, and clears its cache, optionally for a
 * single context id.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;

public interface IAdditionalContextLoader
{
    Task<IEnumerable<AdditionalContextModel>> GetByAiInstructionAsync(string aiInstruction, string language, CancellationToken cancellationToken = default);
    void RemoveCache(Guid? additionalContextId = default);
}
