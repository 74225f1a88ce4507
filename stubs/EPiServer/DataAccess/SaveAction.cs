// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.DataAccess;

[Flags]
public enum SaveAction
{
    Default = 0,
    Save = 1,
    CheckIn = 2,
    Publish = 4,
    Schedule = 8,
    ForceNewVersion = 128,
    ForceCurrentVersion = 256,
    SkipValidation = 512,
    DelayedPublish = 1024
}
