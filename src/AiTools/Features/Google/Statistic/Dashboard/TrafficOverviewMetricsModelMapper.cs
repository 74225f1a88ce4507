/*
 * Copies every traffic overview figure from a fetched API model onto a dashboard model, one
 * property at a time, and returns the same instance typed as the caller's subclass.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

internal static class TrafficOverviewMetricsModelMapper
{
    public static T Populate<T>(T target, TrafficOverviewMetricsApiModel source)
        where T : TrafficOverviewMetricsModel
    {
        // A null source leaves the target untouched and still returns it, so callers can pass a
        // missing result without checking it first.
        if (source == null)
        {
            return target;
        }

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

        // Returning the target rather than a new object lets the extension method chain and keeps
        // any subclass-only fields the caller already set.
        return target;
    }
}
