/*
 * Short length option; GetDescription returns the Description text on its Name property.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Lengths;

public class ShortLength : IAiLength
{
    [Description("under 150 characters")]
    public string Name => "< 150 chars";

    public int Order => 10;
}
