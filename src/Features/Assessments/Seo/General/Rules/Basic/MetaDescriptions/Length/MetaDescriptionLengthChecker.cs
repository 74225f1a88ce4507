/*
 * Grades the meta description's character length against configured criteria. Blank text fails at
 * once as Empty. Otherwise the loop picks the first criterion whose Matches accepts the length and
 * takes display bounds from LengthType 0 criteria. A matched LengthType 1 gives the short keys, 2
 * gives the long keys, and any other value, or no match, passes as Optimal.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.MetaDescriptions.Length;

using static GeneralSeoConstants.Localization;

internal class MetaDescriptionLengthChecker : MetaDescriptionIssueCheckerBase
{
    DorvatixOptions _options;

    public MetaDescriptionLengthChecker(DorvatixOptions options)
    {
        _options = options;
    }

    public override string CheckType => GeneralSeoConstants.CheckTypes.Length;
    public override int ExecutionOrder => 20;
    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        var metaDescription = context.MetaDescription;

        // Null, empty and whitespace-only text all end here as Error Empty. A null description is
        // therefore reported both here and by the missing checker.
        if(string.IsNullOrWhiteSpace(metaDescription))
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Error,
                GeneralSeoConstants.Localization.Empty,
                totalMaxScore,
                normalizedPercentage);
        }

        int textLength = metaDescription.Length;

        // Fallback bounds, shown in the details when no LengthType 0 criterion supplies its own
        // Min or Max.
        var minLength = 100;
        var maxLength = 160;
        LengthCriterion? matchingCriterion = null;

        foreach(var criterion in _options.AiAssistantOptions.MetaDescription.LengthCriteria)
        {
            if(criterion.LengthType == 0)
            {
                if(criterion.Min.HasValue) minLength = criterion.Min.Value;
                if(criterion.Max.HasValue) maxLength = criterion.Max.Value;

                // After a match, the next LengthType 0 criterion still applies its bounds before
                // ending the loop. Earlier ones only update the bounds.
                if(matchingCriterion != null)
                {
                    break;
                }
            }

            // The first matching criterion wins, whatever its LengthType.
            if(matchingCriterion == null && criterion.Matches(textLength))
            {
                matchingCriterion = criterion;
            }
        }

        // Length and bounds are kept as numbers here. The result message gets only the length,
        // while the details also carry min and max.
        var messageData = new Dictionary<string, object?>
        {
            { GeneralSeoConstants.Length, textLength },
        };

        var contextMessageData = new Dictionary<string, object?>
        {
            { GeneralSeoConstants.Length, textLength },
            { GeneralSeoConstants.Min, minLength },
            { GeneralSeoConstants.Max, maxLength },
        };

        if(matchingCriterion != null)
        {
            switch(matchingCriterion.LengthType)
            {
                case 1:

                    // Severity 2 gives Error with TooShort, and any other value gives Warning with
                    // Short. Example: a 90-character text whose first matching criterion has
                    // LengthType 1 and Severity 1 gives Warning Short, with details showing 90
                    // against the configured bounds.
                    var isError = matchingCriterion.Severity == 2;
                    var severity = isError
                        ? AssessmentSeverity.Error
                        : AssessmentSeverity.Warning;
                    var localizationKey = isError
                        ? TooShort
                        : Short;
                    var details = CreateAssessmentDetails(
                        context,
                        localizationKey,
                        contextMessageData);

                    return CreateAssessmentResultTask(
                        severity,
                        localizationKey,
                        totalMaxScore,
                        normalizedPercentage,
                        messageData,
                        details);

                case 2:

                    // Same severity mapping on the long side: Severity 2 gives Error TooLong, and
                    // any other value gives Warning Long.
                    var isSeverityError = matchingCriterion.Severity == 2;
                    var aSeverity = isSeverityError
                        ? AssessmentSeverity.Error
                        : AssessmentSeverity.Warning;
                    var aLocalizationKey = isSeverityError
                        ? TooLong
                        : Long;

                    var aDetails = CreateAssessmentDetails(
                        context,
                        aLocalizationKey,
                        contextMessageData);

                    return CreateAssessmentResultTask(
                        aSeverity,
                        aLocalizationKey,
                        totalMaxScore,
                        normalizedPercentage,
                        messageData,
                        aDetails);
            }
        }

        return CreateAssessmentResultTask(
            AssessmentSeverity.Pass,
            Optimal,
            totalMaxScore,
            normalizedPercentage,
            messageData);
    }
}
