/*
 * Reads the additional contexts from the repository once and keeps them in the add-on's memory
 * cache until RemoveCache drops them. GetByAiInstructionAsync returns the enabled contexts whose
 * instruction list names the given instruction (case-insensitive). The table holds no language, so
 * every context applies to every language.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Microsoft.Extensions.Caching.Memory;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;

internal class AdditionalContextLoader(IAdditionalContextRepository repository, IAiAssistantMemoryCache memoryCache) : IAdditionalContextLoader
{
    private const string CacheKey = "Dorvatix.AiAssistant.AdditionalContexts";

    public async Task<IEnumerable<AdditionalContextModel>> GetByAiInstructionAsync(string aiInstruction, string language, CancellationToken cancellationToken = default)
    {
        if (memoryCache.Get(CacheKey) is not List<AdditionalContextModel> contexts)
        {
            contexts = (await repository.GetAllAsync(cancellationToken)).Select(ToModel).ToList();
            memoryCache.SetWithSize(CacheKey, contexts, AiAssistantCacheEntrySizes.AdditionalContextsKilobytes);
        }

        return contexts.Where(x => !x.IsDisabled && x.AiInstructions.Contains(aiInstruction, StringComparer.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>
    /// All contexts share one cache entry, so removing it for one id clears it for all.
    /// </summary>
    public void RemoveCache(Guid? additionalContextId = default) => memoryCache.Remove(CacheKey);

    internal static AdditionalContextModel ToModel(AdditionalContext entity) => new()
    {
        Id = entity.Id,
        Name = entity.Name,
        Content = entity.Content,
        AiInstructions = SplitAiInstructions(entity.AiInstructions),
        SortOrder = entity.SortOrder,
        IsDisabled = entity.IsDisabled,
    };

    internal static List<string> SplitAiInstructions(string? aiInstructions)
        => (aiInstructions ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    internal static string JoinAiInstructions(IEnumerable<string>? aiInstructions)
        => string.Join(",", (aiInstructions ?? []).Select(x => x.Trim()).Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase));
}
