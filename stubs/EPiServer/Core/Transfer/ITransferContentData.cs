// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core.Transfer;

/// <summary>Content in an export/import package (the add-on imports this namespace but calls nothing in it).</summary>
public interface ITransferContentData
{
}
