// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public interface IPublishedStateAssessor
{
    bool IsPublished(IContent content, PublishedStateCondition condition);
}
