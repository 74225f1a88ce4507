/*
 * Paragraph format; GetDescription returns the Description text on its Name property instead of
 * Name itself.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Formats;

public class ParagraphFormat : IAiFormat
{
    [Description("a paragraph")]
    public string Name => "Paragraph";

    public int Order => 10;
}
