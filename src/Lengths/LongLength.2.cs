/*
 * Long length option; GetDescription returns the Description attribute text on its Name property.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Lengths;

public class LongLength : IAiLength
{
    [Description("less than 4000 characters")]
    public string Name => "< 4000 chars";

    public int Order => 30;
}
