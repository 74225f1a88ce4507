/*
 * Copies the same seventeen traffic figures from a fetched performance API model onto a
 * performance dashboard model. It returns that same instance, typed as the caller's subclass, so
 * calls can be chained.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

internal static class TrafficPerformanceMetricsModelMapper
{
    public static T Populate<T>(T target, TrafficPerformanceMetricsApiModel source)
        where T : TrafficPerformanceMetricsModel
    {
        // The source is read directly with no null check, so a null source throws
        // NullReferenceException here, and callers must pass a fetched model.
        target.Sessions = source.Sessions;
        target.TotalUsers = source.TotalUsers;
        target.ActiveUsers = source.ActiveUsers;
        target.EngagedSessions = source.EngagedSessions;
        target.SessionKeyEventRate = source.SessionKeyEventRate;
        target.AverageSessionDuration = source.AverageSessionDuration;
        target.AverageEngagementTimePerSession = source.AverageEngagementTimePerSession;
        target.BounceRate = source.BounceRate;
        target.NewUsers = source.NewUsers;
        target.KeyEvents = source.KeyEvents;
        target.PurchaseRevenue = source.PurchaseRevenue;
        target.TotalRevenue = source.TotalRevenue;
        target.EngagementRate = source.EngagementRate;
        target.EventCount = source.EventCount;
        target.EventCountPerUser = source.EventCountPerUser;
        target.UserKeyEventRate = source.UserKeyEventRate;
        target.EventValue = source.EventValue;

        return target;
    }
}
