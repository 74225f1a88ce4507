/*
 * Grades the meta description's length. A blank description is an error straight away. Otherwise
 * the length is checked against the configured criteria through GetLengthCriteria. A TooShort or
 * TooLong match gives a warning or an error, depending on the criterion's severity, with details
 * aimed at the meta description property. Anything else passes as "optimal".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.MetaDescriptions.Length;

/// <summary>
/// Checks if the meta description length is within the configured limits.
/// Too short or too long descriptions are detected and reported as issues.
/// </summary>
internal class MetaDescriptionLengthChecker : MetaDescriptionPageIssueCheckerBase
{
    /// <summary>
    /// The raw identifier string for this check.
    /// </summary>
    public const string IdRaw = "ac45feee-a6d4-4b79-9410-bf616d23ffc6";
    /// <summary>
    /// Source of the meta description length criteria passed to GetLengthCriteria.
    /// </summary>
    private readonly DorvatixOptions _options;

    /// <summary>
    /// The unique identifier for this check.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    public MetaDescriptionLengthChecker(DorvatixOptions options) => this._options = options;

    public override Guid Id => IdValue;

    public override string CheckType => "length";

    public override int ExecutionOrder => MetaDescriptionConstants.Length.ExecutionOrder.LengthOrder;

    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;

    public override AssessmentPriority Priority => AssessmentPriority.Low;

    public override Task<AssessmentResult> CheckAsync(
        GeneralPageSeoAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        string? metaDescription = context.MetaDescription;

        // Null, empty and whitespace-only descriptions all stop here as Error "empty" with no
        // details, so they are never length-graded.
        if (string.IsNullOrWhiteSpace(metaDescription))
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Error,
                "empty",
                totalMaxScore,
                normalizedPercentage);
        }

        // The raw length is used, so leading and trailing spaces count.
        int length = metaDescription.Length;
        (int min, int max, LengthCriterion? matchingCriterion) = GetLengthCriteria(
            _options,
            length);

        // The values are ints here, unlike the title length checker, which stores strings.
        var messageData = new Dictionary<string, object> { ["length"] = length };
        var detailsMessageData = new Dictionary<string, object>
        {
            ["length"] = length,
            ["min"] = min,
            ["max"] = max,
        };

        // A matched Range criterion, or any other type, skips both cases and reaches the pass
        // below.
        if (matchingCriterion is not null)
        {
            switch ((LengthConditionType)matchingCriterion.LengthType)
            {
                case LengthConditionType.TooShort:
                {
                    // For example, a 200-character description matching a TooLong criterion with
                    // Error severity gives Error "tooLong". Any other severity gives Warning
                    // "long".
                    bool isError = (LengthSeverity)matchingCriterion.Severity is LengthSeverity.Error;
                    AssessmentSeverity severity = isError ? AssessmentSeverity.Error : AssessmentSeverity.Warning;
                    string localizationKey = isError ? "tooShort" : "short";
                    IEnumerable<AssessmentDetail> details = CreateAssessmentDetails(context, localizationKey, detailsMessageData);
                    return CreateAssessmentResultTask(severity, localizationKey, totalMaxScore, normalizedPercentage, messageData, details);
                }

                case LengthConditionType.TooLong:
                {
                    bool isError = (LengthSeverity)matchingCriterion.Severity is LengthSeverity.Error;
                    AssessmentSeverity severity = isError ? AssessmentSeverity.Error : AssessmentSeverity.Warning;
                    string localizationKey = isError ? "tooLong" : "long";
                    IEnumerable<AssessmentDetail> details = CreateAssessmentDetails(context, localizationKey, detailsMessageData);
                    return CreateAssessmentResultTask(severity, localizationKey, totalMaxScore, normalizedPercentage, messageData, details);
                }
            }
        }

        // No matching TooShort/TooLong criterion found, so the length is within limits.
        return CreateAssessmentResultTask(AssessmentSeverity.Pass, "optimal", totalMaxScore, normalizedPercentage, messageData);
    }
}
