/*
 * Middle length choice; Order 20 sits between short and long.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Lengths;

public class MediumLength : IAiLength
{
    [Description("ranging from 500 to 1000 characters")]
    public virtual string Name => "500-1000 chars";

    public virtual int Order => 20;
}
