/*
 * Decides whether a principal may publish content-issue fixes. The principal needs edit permission
 * on the owner page, on the target content when it differs, and on every shared block linked from
 * a FAQ property's content area. Any block that can't be loaded, or any denied permission, makes
 * the whole check false.
 */
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Security.Principal;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

internal class ContentIssuePublishPermissionChecker
{
    private readonly IContentLoader _contentLoader;
    private readonly IPermissionEvaluator _permissionEvaluator;
    /// <summary>
    /// Returns the block links for a content item and property name, and defaults to reading the
    /// property's ContentArea items.
    /// </summary>
    private readonly Func<IContent, string?, IEnumerable<ContentReference>> _getSharedBlockLinks;

    public ContentIssuePublishPermissionChecker(
        IContentLoader contentLoader,
        IPermissionEvaluator permissionEvaluator,
        Func<IContent, string?, IEnumerable<ContentReference>>? getSharedBlockLinks = null)
    {
        _contentLoader = contentLoader;
        _permissionEvaluator = permissionEvaluator;
        _getSharedBlockLinks = getSharedBlockLinks ?? GetSharedBlockLinks;
    }

    /// <summary>
    /// CompareToIgnoreWorkID treats two versions of the same content as one item, so the target
    /// check is skipped when only the version differs. With no FAQ inputs, the final All over an
    /// empty sequence returns true.
    /// </summary>
    public bool CanPublish(
        IContent ownerContent,
        IContent targetContent,
        IEnumerable<IUpdateTextPropertyInput> propertyInputs,
        LanguageSelector languageSelector,
        IPrincipal principal)
    {
        // user must be allowed to edit the owner page
        if (!_permissionEvaluator.HasPermission(ownerContent, principal))
            return false;

        // when the target is a different content, also check edit rights for it
        if (!targetContent.ContentLink.CompareToIgnoreWorkID(ownerContent.ContentLink)
            && !_permissionEvaluator.HasPermission(targetContent, principal))
        {
            return false;
        }

        // if any issue targets the shared FAQ container block itself, every individually
        // linked shared FAQ block must be editable by the user as well
        return propertyInputs
            .Where(x => (ContentIssueType)x.ContentIssue.ContentIssueType == ContentIssueType.Faq)
            .All(x => CanPublishSharedFaqBlocks(targetContent, x.PropertyName, languageSelector, principal));
    }

    private bool CanPublishSharedFaqBlocks(
        IContent targetContent,
        string? propertyName,
        LanguageSelector languageSelector,
        IPrincipal principal)
    {
        foreach (var blockContentLink in _getSharedBlockLinks(targetContent, propertyName))
        {
            // A block that can't be loaded in the requested language fails the check in the same
            // way as a denied permission.
            if (!_contentLoader.TryGet(blockContentLink, languageSelector, out IContent blockContent)
                || !_permissionEvaluator.HasPermission(blockContent, principal))
            {
                return false;
            }
        }

        return true;
    }

    private static IEnumerable<ContentReference> GetSharedBlockLinks(IContent content, string? propertyName)
    {
        // A missing property, or a value that isn't a ContentArea, yields no links, so that FAQ
        // input passes. Null or empty references in the area are dropped.
        var contentArea = content.Property[propertyName!]?.Value as ContentArea;
        if (contentArea is null)
            return [];

        return contentArea.Items
            .Select(x => x.ContentLink)
            .Where(x => !ContentReference.IsNullOrEmpty(x));
    }
}
