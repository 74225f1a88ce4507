/*
 * Generates text for many items at once, optionally limited by site, language and categories, with
 * publish and regenerate flags, and returns a status for each key.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

namespace Dorvatix.CMS.AiAssistant.AiTools;

public interface IBulkTextGenerator
{
    Task<Dictionary<string, TextGeneratorStatusModel>> GenerateTextAsync(Guid? siteDefinitionId = null, string? language = null, bool shouldPublish = false, bool shouldRegenerate = false, Data.Types.SiteProfileCategory[]? categories = null);
}
