/*
 * Declares the summary output format, named "Summary", with Order 50; both members are virtual, so
 * subclasses can override them.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Formats
{
    public class SummaryFormat : IAiFormat
    {
        [Description("a summary")]
        public virtual string Name => nameof(SummaryFormat).Replace("Format", string.Empty);

        public virtual int Order => 50;
    }
}
