/*
 * Informational tone with order 40 and description "informational".
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Tones;

public class InformationalTone : IAiTone
{
    [Description("informational")] public string Name => "Informational";

    public int Order => 40;
}
