// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAccess;

[Flags]
public enum SaveAction
{
    None = 0,
    Save = 1,
    CheckIn = 2,
    Publish = 3,
    Reject = 4,
    Schedule = 5,
    RequestApproval = 6,
    CheckOut = 7,
    ActionMask = 0xF,
    ForceNewVersion = 0x80,
    ForceCurrentVersion = 0x100,
    SkipValidation = 0x200,
    DelayedPublish = 0x400,
}
