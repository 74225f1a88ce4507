/*
 * Declares the report output format, named "Report" the same way, with Order 60.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Formats
{
    public class ReportFormat : IAiFormat
    {
        [Description("a report")]
        public virtual string Name => nameof(ReportFormat).Replace("Format", string.Empty);

        public virtual int Order => 60;
    }
}
