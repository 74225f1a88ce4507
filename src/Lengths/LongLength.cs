/*
 * Longest length choice, with the highest Order of the three.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Lengths;

public class LongLength : IAiLength
{
    [Description("less than 4000 characters")]
    public virtual string Name => "< 4000 chars";

    public virtual int Order => 30;
}
