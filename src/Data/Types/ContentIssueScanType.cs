/*
 * Content issue scan kinds; Attribute is the default value 0.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum ContentIssueScanType
{
    Attribute,
    PropertyConfiguration
}
