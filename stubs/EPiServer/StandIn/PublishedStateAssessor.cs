// Part of the CMS stand-in (EPiServer.* is not served here): whether content is published now.
using EPiServer.Core;

namespace EPiServer.StandIn;

public class PublishedStateAssessor : IPublishedStateAssessor
{
    public bool IsPublished(IContent content, PublishedStateCondition condition)
    {
        if (content is not IVersionable versionable) return content != null && !content.IsDeleted;
        if (content.IsDeleted || versionable.Status != VersionStatus.Published) return false;
        if ((condition & PublishedStateCondition.IgnoreSchedule) != 0) return true;
        var now = DateTime.UtcNow;
        return (versionable.StartPublish == null || versionable.StartPublish <= now) && (versionable.StopPublish == null || versionable.StopPublish > now);
    }
}
