/*
 * Tone named Professional, described as professional, with Order 10; members are virtual.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Tones;

public class ProfessionalTone : IAiTone
{
    [Description("professional")]
    public virtual string Name => "Professional";

    public virtual int Order => 10;
}
