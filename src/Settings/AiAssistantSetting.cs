/*
 * Plain settings shapes: a root holding the connector choice and the issue-scan setting. A null
 * DutyCycle means nothing valid is saved, and DefaultDutyCycle applies.
 */
namespace Dorvatix.CMS.AiAssistant.Settings;

public class AiAssistantSetting
{
    public virtual AiServiceConnectorSetting AiServiceConnectorSetting { get; set; } = new();
    public virtual IssueScanSetting IssueScanSetting { get; set; } = new();
}

public class IssueScanSetting
{
    public virtual double? DutyCycle { get; set; }
    public virtual double DefaultDutyCycle { get; set; }
}

public class AiServiceConnectorSetting
{
    public virtual string AiServiceConnector { get; set; }
}
