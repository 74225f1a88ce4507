/*
 * Medium length option; GetDescription returns the Description attribute text on its Name.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Lengths;

public class MediumLength : IAiLength
{
    [Description("ranging from 500 to 1000 characters")]
    public string Name => "500-1000 chars";

    public int Order => 20;
}
