/*
 * Holds four settable double rate-limit figures for requests and tokens, with no logic of its own.
 */
namespace Dorvatix.CMS.AiAssistant.TextSuggestions
{
    public class RateLimit
    {
        public double RemainingRequests { get; set; }
        public double RemainingTokens { get; set; }
        public double ResetRequests { get; set; }
        public double ResetTokens { get; set; }
    }
}
