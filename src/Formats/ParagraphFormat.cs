/*
 * Declares the paragraph output format, named "Paragraph" by stripping "Format" from the class
 * name, with Order 10.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Formats
{
    public class ParagraphFormat : IAiFormat
    {
        [Description("a paragraph")]
        public virtual string Name => nameof(ParagraphFormat).Replace("Format", string.Empty);

        public virtual int Order => 10;
    }
}
