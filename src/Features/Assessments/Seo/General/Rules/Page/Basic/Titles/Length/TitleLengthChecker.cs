/*
 * Grades the page title's length against the configured meta title length criteria. A single pass
 * over the criteria collects, from Range entries, the min and max shown to editors, and finds the
 * first criterion that matches the length. A TooShort or TooLong match becomes a warning or an
 * error, with details pointing at the meta title property. Anything else passes as "optimal".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.Titles.Length;

/// <summary>
/// Checks if the length of the page title is within the configured limits.
/// Too short or too long titles are detected and reported as issues.
/// </summary>
internal class TitleLengthChecker : TitlePageIssueCheckerBase
{
    /// <summary>
    /// The raw identifier string for this check.
    /// </summary>
    public const string IdRaw = "7684fc4e-f55e-4ff8-a926-cf4f1b701c0b";
    /// <summary>
    /// Holds the configured meta title length criteria read by each check.
    /// </summary>
    private readonly DorvatixOptions _options;

    /// <summary>
    /// The unique identifier for this check.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    /// <summary>
    /// Initializes a new instance of the <see cref="TitleLengthChecker"/> class.
    /// </summary>
    /// <param name="options">The Dorvatix options containing title length configuration.</param>
    public TitleLengthChecker(DorvatixOptions options) => this._options = options;

    public override Guid Id => IdValue;

    public override string CheckType => "length";

    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;

    public override AssessmentPriority Priority => AssessmentPriority.Low;

    public override int ExecutionOrder => TitleConstants.ExecutionOrder.LengthCheck;

    public override Task<AssessmentResult> CheckAsync(
        GeneralPageSeoAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // A missing title counts as length 0 and is still graded against the criteria.
        int length = context.Title?.Length ?? 0;
        // These defaults are used only in the message data when no Range criterion supplies Min or
        // Max. They never decide the outcome.
        int min = 50;
        int max = 60;

        LengthCriterion? matchingCriterion = null;

        // Criteria are read in configured order. The first match wins even if a later criterion
        // also matches.
        foreach (LengthCriterion criterion in _options.AiAssistantOptions.MetaTitle.LengthCriteria)
        {
            if ((LengthConditionType)criterion.LengthType is LengthConditionType.Range)
            {
                if (criterion.Min.HasValue)
                {
                    min = criterion.Min.Value;
                }
                if (criterion.Max.HasValue)
                {
                    max = criterion.Max.Value;
                }

                // The loop stops at a Range criterion only after a match. Range entries seen
                // before then, and this one, have already set min and max. Any later ones are
                // never read.
                if (matchingCriterion is not null)
                {
                    break;
                }
            }

            // Range criteria can match too. Such a match falls through the switch below and passes
            // as "optimal".
            if (matchingCriterion is null && criterion.Matches(length))
            {
                matchingCriterion = criterion;
            }
        }

        // Values are stored as strings here. The details also carry min and max.
        var messageData = new Dictionary<string, object> { ["length"] = length.ToString() };
        var detailsMessageData = new Dictionary<string, object>
        {
            ["length"] = length.ToString(),
            ["min"] = min.ToString(),
            ["max"] = max.ToString(),
        };

        if (matchingCriterion is not null)
        {
            switch ((LengthConditionType)matchingCriterion.LengthType)
            {
                case LengthConditionType.TooShort:
                {
                    // Error severity yields the key "tooShort". Any other severity yields a
                    // warning with the key "short". For example, a 30-character title matching a
                    // TooShort criterion of Warning severity gives Warning "short".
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
