/*
 * Report format; GetDescription returns the Description text on Name rather than Name itself.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Formats;

public class ReportFormat : IAiFormat
{
    [Description("a report")]
    public string Name => "Report";

    public int Order => 60;
}
