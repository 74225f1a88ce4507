/*
 * Marks SEO page stats as final (0) or still incomplete (1).
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum SeoPageStatsDataState
{
    Final = 0,
    Incomplete = 1
}
