/*
 * Summary format; GetDescription returns the Description text on its Name property.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Formats;

public class SummaryFormat : IAiFormat
{
    [Description("a summary")]
    public string Name => "Summary";

    public int Order => 50;
}
