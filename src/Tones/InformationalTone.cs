/*
 * Tone named Informational, described as informational, with Order 40; members are virtual.
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Tones;

public class InformationalTone : IAiTone
{
    [Description("informational")]
    public virtual string Name => "Informational";

    public virtual int Order => 40;
}
