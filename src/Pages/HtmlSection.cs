/*
 * Record describing one section of text: its word count, its start position, and its optional
 * heading and heading level.
 */
namespace Dorvatix.CMS.AiAssistant.Pages;

public record HtmlSection {
    public string Text { get; set; } = string.Empty;
    public int WordCount { get; set; }
    public int StartWordIndex { get; set; }  // Track position in original text
    public string? Heading { get; set; }
    public int HeadingLevel { get; set; }
}
