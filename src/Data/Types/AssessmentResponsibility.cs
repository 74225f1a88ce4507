/*
 * Roles responsible for a finding, numbered 1 to 4; 0 is unnamed.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum AssessmentResponsibility
{
    Development = 1,
    ContentEditing,
    VisualDesign,
    UxDesign
}
