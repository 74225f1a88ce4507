/*
 * Splits a parsed HtmlAgilityPack body node into a read-only list of sections.
 */
using System.Collections.Generic;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Pages;

public interface IHtmlSectionExtractor
{
    IReadOnlyList<HtmlSection> Extract(HtmlNode bodyNode);
}
