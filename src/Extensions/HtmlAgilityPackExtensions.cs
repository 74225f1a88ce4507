/*
 * Wrappers over XPath selection that return null instead of throwing for a null node, a blank
 * expression or an ArgumentException from the selection.
 */
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Extensions;

public static class HtmlAgilityPackExtensions
{
    public static HtmlNode? SelectOneNode(this HtmlNode node, string xpath)
    {
        if (node == null || string.IsNullOrWhiteSpace(xpath))
        {
            return null;
        }

        try
        {
            return node.SelectSingleNode(xpath);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    public static HtmlNodeCollection? SelectManyNodes(this HtmlNode node, string xpath)
    {
        if (node == null || string.IsNullOrWhiteSpace(xpath))
        {
            return null;
        }

        try
        {
            // No match also gives null from SelectNodes, so callers cannot tell no match from bad
            // input.
            return node.SelectNodes(xpath);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
