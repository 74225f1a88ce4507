/*
 * Image detail levels; the members are lowercase, so their names print as is, with values 0, 1 and
 * 2.
 */
namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Shared;

public enum ImageDetails
{
    low,
    high,
    auto
}
