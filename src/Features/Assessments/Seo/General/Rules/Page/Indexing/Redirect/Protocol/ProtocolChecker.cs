/*
 * Fails a page whose redirect chain holds both http and https URLs, returning an error with
 * details, and passes any other recorded chain; an empty or missing chain gives the null result.
 * Its ExecutionOrder of 20 is above RedirectCountChecker's 10 under the same redirect rule.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Framework.Localization;
using System.Linq;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect.Protocol;

internal class ProtocolChecker : RedirectPageIssueCheckerBase
{
    public const string IdRaw = "1d5cb296-fa6f-41fa-b106-9f03b858c90a";

    public static readonly Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;
    public override string CheckType => SeoIssueCheckTypes.Protocol;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentPriority Priority => AssessmentPriority.Medium;
    public override AssessmentScope Scope => AssessmentScope.Public;
    public override int ExecutionOrder => RedirectConstants.Protocol.ExecutionOrder;

    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        if(context.RedirectChains == null || context.RedirectChains.Count == 0)
        {
            return NullAssessmentResult();
        }

        if(IsMixedRedirectChain(context.RedirectChains)) 
        {
            return CreateAssessmentResultTask(AssessmentSeverity.Error, AssessmentTranslationKeys.Mixed, totalMaxScore, normalizedPercentage, null, CreateAssessmentDetails(AssessmentTranslationKeys.Mixed));
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, AssessmentTranslationKeys.Optimal, totalMaxScore, normalizedPercentage);
    }

    private bool IsMixedRedirectChain(List<string> redirectChains)
    {
        // One URL cannot mix schemes, so a chain shorter than two is never mixed.
        if(redirectChains.Count < 2)
        {
            return false;
        }

        bool hasHttpRedirect = redirectChains.Any(url => url.StartsWith("http://", StringComparison.OrdinalIgnoreCase));
        bool hasHttpsRedirect = redirectChains.Any(url => url.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        return hasHttpRedirect && hasHttpsRedirect;
    }
}
