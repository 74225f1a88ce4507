/*
 * Page locations where a keyword can appear, with explicit values 0 to 3.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum KeywordPlacement
{
    Content = 0,
    Headings = 1,
    Title = 2,
    MetaDescription = 3,
}
