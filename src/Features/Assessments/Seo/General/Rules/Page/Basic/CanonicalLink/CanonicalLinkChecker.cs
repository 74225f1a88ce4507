/*
 * Grades the canonical link from the page's parsed canonical link info. Missing info or an
 * insecure-protocol error yields the null result. Any other invalid state gives a warning whose
 * key names the error, and a valid link passes.
 */
using System;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.CanonicalLink;

/// <summary>
/// Checks if a canonical link element is present and valid.
/// </summary>
internal class CanonicalLinkChecker : CanonicalLinkPageIssueCheckerBase
{
    /// <summary>
    /// The raw identifier string for this check.
    /// </summary>
    public const string IdRaw = "5390b272-90f2-453b-848e-cf5d4b42f185";

    /// <summary>
    /// The unique identifier for this check.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;

    public override string CheckType => "";

    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override AssessmentPriority Priority => AssessmentPriority.High;

    /// <summary>
    /// Public scope, unlike the other checkers here, which leave Scope to the base.
    /// </summary>
    public override AssessmentScope Scope => AssessmentScope.Public;

    public override async Task<AssessmentResult> CheckAsync(
        GeneralPageSeoAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // HTTP/HTTPS protocol mismatch is handled by HtmlProtocolSecurityChecker
        if (context.CanonicalLinkInfo is null)
        {
            // Without parsed info there is nothing to grade, so the null result is returned.
            return await NullAssessmentResult();
        }

        // This is tested before IsValid, so an insecure canonical never produces a warning here.
        if (context.CanonicalLinkInfo.ValidationError == CanonicalValidationError.InsecureProtocol)
        {
            return await NullAssessmentResult();
        }

        if (!context.CanonicalLinkInfo.IsValid)
        {
            // Any error value without its own key maps to "malformed".
            string localizationKey = context.CanonicalLinkInfo.ValidationError switch
            {
                CanonicalValidationError.EmptyHref => "emptyHref",
                CanonicalValidationError.Missing => "missing",
                CanonicalValidationError.RelativePathWarning => "relativePathWarning",
                _ => "malformed",
            };
            // The details carry only the key, with no target property path.
            System.Collections.Generic.IEnumerable<AssessmentDetail> canonicalDetails = CreateAssessmentDetails(
                localizationKey,
                propertyPath: null);

            return await CreateAssessmentResultTask(
                AssessmentSeverity.Warning,
                localizationKey,
                totalMaxScore,
                normalizedPercentage,
                details: canonicalDetails);
        }

        // The link is valid, so the result passes under "valid".
        return await CreateAssessmentResultTask(
            AssessmentSeverity.Pass,
            "valid",
            totalMaxScore,
            normalizedPercentage);
    }
}
