// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public interface IChangeTrackable
{
    DateTime Created { get; set; }
    string? CreatedBy { get; set; }
    DateTime Changed { get; set; }
    string? ChangedBy { get; set; }
    DateTime Saved { get; set; }
}
