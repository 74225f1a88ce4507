/*
 * Grades the page title's character length against configured length criteria and returns Pass,
 * Warning or Error. The loop picks the first criterion whose Matches accepts the length. It takes
 * the minimum and maximum shown to editors in the details from criteria with LengthType 0. A
 * matched LengthType 1 gives the short keys, 2 gives the long keys, and any other value, or no
 * match, passes as Optimal.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.Titles.Length;

using static Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.GeneralSeoConstants.Localization;

internal class TitleLengthChecker : TitleIssueCheckerBase
{
    DorvatixOptions _options;

    public TitleLengthChecker(DorvatixOptions options)
    {
        _options = options;
    }

    public override string CheckType => GeneralSeoConstants.CheckTypes.Length;
    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
    public override int ExecutionOrder => 20;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // A missing title counts as length 0, so it is still graded by the criteria.
        var textLength = context.Title?.Length ?? 0;

        // Fallback bounds, used only in the details when no LengthType 0 criterion supplies its
        // own Min or Max.
        var minLength = 50;
        var maxLength = 60;
        LengthCriterion? matchingCriterion = null;

        foreach(var criterion in _options.AiAssistantOptions.MetaTitle.LengthCriteria)
        {
            if(criterion.LengthType == 0)
            {
                if(criterion.Min.HasValue) minLength = criterion.Min.Value;
                if(criterion.Max.HasValue) maxLength = criterion.Max.Value;

                // Once a match is found, the next LengthType 0 criterion still applies its bounds
                // and then ends the loop. Before a match, such criteria only update the bounds and
                // the loop continues.
                if(matchingCriterion != null)
                {
                    break;
                }
            }

            // Only the first match counts; later criteria that also match are ignored.
            if(matchingCriterion == null && criterion.Matches(textLength))
            {
                matchingCriterion = criterion;
            }
        }

        var messageData = new Dictionary<string, object?>
        {
            { GeneralSeoConstants.Length, textLength.ToString() },
        };

        // Values are stored as strings. The result message gets only the length, while the details
        // add min and max so editors see the target range.
        var contextMessageData = new Dictionary<string, object?>
        {
            { GeneralSeoConstants.Length, textLength.ToString() },
            { GeneralSeoConstants.Min, minLength.ToString() },
            { GeneralSeoConstants.Max, maxLength.ToString() },
        };

        if(matchingCriterion != null)
        {
            switch(matchingCriterion.LengthType)
            {
                case 1:

                    // Severity 2 maps to Error with TooShort, and any other value maps to Warning
                    // with Short. Example: a 40-character title whose first matching criterion has
                    // LengthType 1 and Severity 2 gives Error TooShort.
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

                    // Same mapping on the long side: Severity 2 gives Error TooLong, and any other
                    // value gives Warning Long.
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
