/*
 * Builds an assessment category's key from its ToString text via ToCamelCase.
 */
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Data.Types;

public static class AssessmentCategoryExtensions
{
    public static string GetKey(this AssessmentCategory category) => category.ToString().ToCamelCase();
}
