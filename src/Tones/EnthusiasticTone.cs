/*
 * Tone named Enthusiastic, described as enthusiastic, with Order 30; its members are virtual.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Tones;

public class EnthusiasticTone : IAiTone
{
    [Description("enthusiastic")]
    public virtual string Name => "Enthusiastic";

    public virtual int Order => 30;
}
