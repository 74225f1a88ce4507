/*
 * Marks an assessment rule with the assessment type whose configuration it belongs to.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class ConfigurationClassAttribute(AssessmentType assessmentType) : Attribute
{
    public AssessmentType AssessmentType { get; } = assessmentType;
}
