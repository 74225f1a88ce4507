/*
 * Maps a traffic source host to the name of the first known AI service it matches, or else returns
 * the trimmed host.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

internal static class AiTrafficSourceNameResolver
{
    public static string Resolve(string source)
    {
        // Makes "chatgpt.com." compare equal to "chatgpt.com".
        string normalizedSource = source.Trim().TrimEnd('.');
        AiTrafficSourceDefinition? knownSource = AiTrafficSources.KnownAiSources
            .FirstOrDefault(definition => definition.Matches(normalizedSource));

        return knownSource?.Name ?? normalizedSource;
    }
}
