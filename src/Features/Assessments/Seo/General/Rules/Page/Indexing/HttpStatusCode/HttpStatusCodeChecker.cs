/*
 * Turns the page's HTTP status code into a result: any 4xx or 5xx code is an error carrying the
 * code in its details, and every other code, redirects included, passes with the valid key and no
 * details.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Net;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.HttpStatusCode;

internal class HttpStatusCodeChecker : HttpStatusCodePageIssueCheckerBase
{
    public const string IdRaw = "2bb0f3ae-ab8f-49cf-9d9b-eab06f799a30";

    public static readonly Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;
    public override string CheckType => SeoIssueCheckTypes.Default;
    public override ImpactWeight ImpactWeight => ImpactWeight.Critical;
    public override AssessmentPriority Priority => AssessmentPriority.Critical;
    public override AssessmentScope Scope => AssessmentScope.Public;

    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        // Pass and Valid are defaults that only the two ranges below replace; e.g. 404 becomes
        // Is4xx with Error and 503 becomes Is5xx with Error, while 200 or 301 keeps the defaults.
        var statusTranslationKey = AssessmentTranslationKeys.Valid;
        var assessmentSeverity = AssessmentSeverity.Pass;
        var statusCode = (int)context.StatusCode;
        IEnumerable<AssessmentDetail>? details = null;

        if(statusCode >= 400 && statusCode <= 499)
        {
            statusTranslationKey = AssessmentTranslationKeys.Is4xx;
            assessmentSeverity = AssessmentSeverity.Error;
        }
        else if(statusCode >= 500 && statusCode <= 599)
        {
            statusTranslationKey = AssessmentTranslationKeys.Is5xx;
            assessmentSeverity = AssessmentSeverity.Error;
        }

        // Details are built only for a failure, so a pass hands null details to
        // CreateAssessmentResultTask.
        if(assessmentSeverity != AssessmentSeverity.Pass)
        {
            details = CreateAssessmentDetails(statusTranslationKey, messageData: new Dictionary<string, object?> { ["statusCode"] = statusCode });
        }

        return CreateAssessmentResultTask(assessmentSeverity, statusTranslationKey, totalMaxScore, normalizedPercentage, null, details);
    }
}
