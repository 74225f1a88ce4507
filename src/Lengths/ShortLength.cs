/*
 * Shortest length choice, with the lowest Order, 10.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Lengths;

public class ShortLength : IAiLength
{
    [Description("under 150 characters")]
    public virtual string Name => "< 150 chars";

    public virtual int Order => 10;
}
