/*
 * Enthusiastic tone with order 30 and description "enthusiastic".
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Tones;

public class EnthusiasticTone : IAiTone
{
    [Description("enthusiastic")] public string Name => "Enthusiastic";

    public int Order => 30;
}
