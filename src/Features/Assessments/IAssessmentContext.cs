/*
 * Minimal context every assessment receives: the scope it covers and its assessment type.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public interface IAssessmentContext
{
    AssessmentScope Scope { get; }
    AssessmentType Type { get; }
}
