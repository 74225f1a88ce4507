/*
 * Professional tone with order 10 and description "professional".
 */
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Tones;

public class ProfessionalTone : IAiTone
{
    [Description("professional")] public string Name => "Professional";

    public int Order => 10;
}
