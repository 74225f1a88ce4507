/*
 * Extension form of TrafficOverviewMetricsModelMapper.Populate that fills any overview-model
 * subclass and returns it as its concrete type.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

internal static class TrafficAcquisitionModelExtensions
{
    public static T Populate<T>(this T target, TrafficOverviewMetricsApiModel source)
        where T : TrafficOverviewMetricsModel
        => TrafficOverviewMetricsModelMapper.Populate(target, source);
}
