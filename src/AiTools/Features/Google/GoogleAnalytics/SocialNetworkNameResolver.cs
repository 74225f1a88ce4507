/*
 * Turns a traffic source string into a display name for its social network, returning the trimmed
 * source unchanged when no network matches.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

internal static class SocialNetworkNameResolver
{
    /// <summary>
    /// Definitions are tried in order and the first match wins.
    /// </summary>
    private static readonly NetworkDefinition[] NetworkDefinitions =
    [
        new("Facebook", ["facebook.com"]),
        new("Instagram", ["instagram.com"]),
        new("LinkedIn", ["linkedin.com", "lnkd.in"]),
        new("X / Twitter", ["x.com", "twitter.com", "t.co"], ["x", "twitter"]),
        new("YouTube", ["youtube.com", "youtu.be"]),
        new("Reddit", ["reddit.com"]),
        new("TikTok", ["tiktok.com"]),
        new("Pinterest", ["pinterest.com", "pin.it"]),
        new("Snapchat", ["snapchat.com"]),
        new("Threads", ["threads.net", "threads.com"]),
        new("WhatsApp", ["whatsapp.com", "wa.me"]),
        new("Telegram", ["telegram.me", "t.me"]),
        new("Discord", ["discord.com", "discord.gg"]),
        new("Twitch", ["twitch.tv"])
    ];

    public static string Resolve(string source)
    {
        // Trailing dots are stripped so a fully qualified host such as facebook.com. still
        // matches.
        var normalizedSource = source.Trim().TrimEnd('.');

        return NetworkDefinitions
            .FirstOrDefault(definition => definition.Matches(normalizedSource))?
            .Name ?? normalizedSource;
    }

    private sealed class NetworkDefinition
    {
        public NetworkDefinition(
            string name,
            IReadOnlyCollection<string> domains,
            IReadOnlyCollection<string>? sources = null)
        {
            Name = name;
            Domains = domains;
            Sources = sources;
        }

        public string Name { get; }

        private IReadOnlyCollection<string> Domains { get; }

        /// <summary>
        /// Only X / Twitter has aliases, for the bare sources x and twitter.
        /// </summary>
        private IReadOnlyCollection<string>? Sources { get; }

        /// <summary>
        /// Matches, ignoring case, the display name itself, an exact domain, any subdomain of a
        /// domain, or an extra alias. The subdomain test requires a leading dot, so m.facebook.com
        /// matches facebook.com but xt.co does not match t.co.
        /// </summary>
        public bool Matches(string source)
        {
            return string.Equals(source, Name, StringComparison.OrdinalIgnoreCase)
                || Domains.Any(domain => string.Equals(source, domain, StringComparison.OrdinalIgnoreCase)
                    || source.EndsWith($".{domain}", StringComparison.OrdinalIgnoreCase))
                || Sources is not null && Sources.Any(candidate => string.Equals(source, candidate, StringComparison.OrdinalIgnoreCase));
        }
    }
}
