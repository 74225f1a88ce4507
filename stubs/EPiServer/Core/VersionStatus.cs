// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public enum VersionStatus
{
    NotCreated = 0,
    Rejected = 1,
    CheckedOut = 2,
    CheckedIn = 3,
    Published = 4,
    PreviouslyPublished = 5,
    DelayedPublish = 6,
    AwaitingApproval = 7,
}
