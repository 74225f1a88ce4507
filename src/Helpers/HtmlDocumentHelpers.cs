/*
 * Pulls readable text and schema.org structured data out of HTML parsed with HtmlAgilityPack.
 * ExtractContentNodes picks the outermost elements matching the requested tags. The
 * ExtractContentText overloads strip chrome, scripts and optionally h1 headings from nodes and
 * return their decoded inner text. ExtractAllCreativeWorks reads JSON-LD script blocks and maps
 * each typed object to a CreativeWork through SchemaSerializer. Text extraction removes nodes from
 * the tree it is given, so the caller's document is changed.
 */
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Schemas;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.Helpers;

internal static class HtmlDocumentHelpers
{

    /// <summary>
    /// Builds one XPath union such as "//main | //article" from the tag names, skipping blank ones
    /// and defaulting to body when none are given. Results stream lazily. A match nested inside
    /// another match is skipped, so its text is returned once.
    /// </summary>
    public static IEnumerable<HtmlNode> ExtractContentNodes(HtmlNode nodes, params string[] extractFromTags)
    {
        if (extractFromTags is null || extractFromTags.Length == 0)
        {
            extractFromTags = ["body"];
        }

        var xpath = string.Join(" | ", extractFromTags.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => $"//{t.Trim()}"));

        var matchedNodes = nodes.SelectManyNodes(xpath);

        if (matchedNodes is null || matchedNodes.Count == 0)
        {
            yield break;
        }

        var nodeList = matchedNodes.Cast<HtmlNode>().ToList();
        var selectedNodes = new HashSet<HtmlNode>(nodeList);

        foreach (var node in nodeList)
        {
            var hasSelectedAncestor = node.Ancestors().Any(selectedNodes.Contains);
            if (!hasSelectedAncestor)
            {
                yield return node;
            }
        }
    }

    /// <summary>
    /// Each node's text ends with a line break. Removal acts on the nodes passed in, altering their
    /// document.
    /// </summary>
    public static string ExtractContentText(IEnumerable<HtmlNode> nodes, bool excludeH1 = true, params string[] extractFromTags)
    {
        var sb = new StringBuilder();

        foreach (var parentNode in nodes)
        {
            RemoveNodes(parentNode);

            if (excludeH1)
            {
                RemoveH1(parentNode);
            }

            sb.AppendLine(HtmlEntity.DeEntitize(parentNode.InnerText));
        }

        return sb.ToString();
    }

    public static string ExtractContentText(HtmlNode node, bool excludeH1 = true, params string[] extractFromTags)
    {
        RemoveNodes(node);

        if (excludeH1)
        {
            RemoveH1(node);
        }

        return HtmlEntity.DeEntitize(node.InnerText);
    }

    /// <summary>
    /// Returns null for null or whitespace input. The whole document node is used, so chrome
    /// anywhere in the page is removed before reading.
    /// </summary>
    public static string ExtractContentText(string pageHtml, bool excludeH1 = true, params string[] extractFromTags)
    {
        if (string.IsNullOrWhiteSpace(pageHtml))
        {
            return null;
        }

        var doc = new HtmlDocument { OptionFixNestedTags = true };
        doc.LoadHtml(pageHtml);

        var html = doc.DocumentNode;

        return ExtractContentText(html, excludeH1, extractFromTags);
    }

    public static List<ICreativeWork> ExtractAllCreativeWorks(this HtmlNode node)
    {
        var creativeWorks = new List<ICreativeWork>();

        var scriptNodes = node.SelectNodes("//script[@type='application/ld+json']");
        if (scriptNodes is null)
        {
            return creativeWorks;
        }

        foreach (var script in scriptNodes)
        {
            try
            {
                // Parse errors here, and a @graph that is not an array, throw into the catch
                // below, which drops only that script block.
                using var doc = JsonDocument.Parse(HtmlEntity.DeEntitize(script.InnerText).Trim());
                var root = doc.RootElement;

                if (root.ValueKind == JsonValueKind.Object)
                {
                    if (root.TryGetProperty("@graph", out var graph))
                    {
                        foreach (var item in graph.EnumerateArray())
                        {
                            var result = MapToCreativeWork(item);
                            if (result is not null) creativeWorks.Add(result);
                        }
                    }
                    else
                    {
                        var result = MapToCreativeWork(root);
                        if (result is not null) creativeWorks.Add(result);
                    }
                }
                else if (root.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in root.EnumerateArray())
                    {
                        var result = MapToCreativeWork(item);
                        if (result is not null) creativeWorks.Add(result);
                    }
                }
            }
            catch
            {
                // swallow malformed JSON
            }
        }
        return creativeWorks;
    }


    private static ICreativeWork MapToCreativeWork(JsonElement element)
    {
        // Try to get the @type
        if (!element.TryGetProperty("@type", out _))
        {
            return null;
        }

        if (!SchemaSerializer.TryDeserializeObject<CreativeWork>(element.GetRawText(), out var creativeWork))
        {
            return null;
        }

        return creativeWork;
    }

    /// <summary>
    /// Strips chrome and non-text elements so their text does not leak into InnerText.
    /// </summary>
    private static void RemoveNodes(HtmlNode root)
    {
        RemoveNodes(root, ".//header | .//footer | .//script | .//style | .//noscript | .//iframe | .//svg | .//nav");
    }

    private static void RemoveH1(HtmlNode root)
    {
        RemoveNodes(root, ".//h1");
    }

    /// <summary>
    /// SelectNodes gives null when nothing matches, hence the early return.
    /// </summary>
    private static void RemoveNodes(HtmlNode root, string xpath)
    {
        var nodes = root.SelectNodes(xpath);

        if (nodes is null)
            return;

        foreach (var node in nodes)
        {
            node.Remove();
        }
    }
}
