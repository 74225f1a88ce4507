// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core.Transfer;

/// <summary>Content as exported for transfer between sites.</summary>
public interface ITransferContentData
{
    IContent? RawContent { get; }
}
