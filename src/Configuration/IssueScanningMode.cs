/*
 * Three issue scanning modes: attributes, property settings, or both together.
 */
namespace Dorvatix.CMS.AiAssistant.Configuration;

public enum IssueScanningMode
{
    UseAttributes,
    UsePropertySettings,
    UseAttributesAndPropertySettings
}
