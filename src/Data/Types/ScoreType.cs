/*
 * Internal score kinds, one per assessment area.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum ScoreType
{
    InternalSeo,
    InternalPerformance,
    InternalAccessibility,
    InternalSecurity,
    InternalSearch
}
