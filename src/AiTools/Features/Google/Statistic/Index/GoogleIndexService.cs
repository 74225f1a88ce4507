/*
 * Produces the index overview from fixed numbers: neither the input's site mapping nor the
 * cancellation token affects the result, so every call returns the same summary.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Index;

internal class GoogleIndexService : IGoogleIndexService
{

    public async Task<GoogleIndexOverviewResponse> OverviewAsync(GoogleIndexOverviewInput input, CancellationToken cancellationToken = default)
    {
        // Both groups add up to 39, presence as 1+6+1+1+2+2+1+25 and status as 1+4+2+31+1, so
        // changing one count without the other breaks that match.
        return new GoogleIndexOverviewResponse
        {
            Data = new GoogleIndexSummary
            {
                Presence = new GoogleIndexSummary.PresenceModel
                {
                    BlockedByRobotsDotTxt = 1,
                    CrawledNotIndexed = 6,
                    DuplicateDueToGoogleChoseDifferentCanonicalThanUser = 1,
                    ExcludedByNoIndexTag = 1,
                    IndexedNotSubmittedInSitemap = 2,
                    IndexedButBlockedByRobotsDotTxt = 2,
                    ServerError5xx = 1,
                    SubmittedAndIndexed = 25
                },
                Status = new GoogleIndexSummary.StatusModel
                {
                    Fail = 1,
                    Neutral = 4,
                    Partial = 2,
                    Pass = 31,
                    VerdictUnspecified = 1
                }
            }
        };
    }
}
