/*
 * Answers rights questions for the current principal. Edit and create come straight from the
 * access evaluator, while a write also needs a version that is not read-only and no lock held by
 * another user. A read of published content needs a published versionable item and read access.
 */
using EPiServer.Core;
using EPiServer.Security;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed class FaqGadgetAccess
{
    private IContentAccessEvaluator _contentAccessEvaluator;
    private IPrincipalAccessor _principalAccessor;
    private IEnumerable<IContentLockEvaluator> _contentLockEvaluators;

    public FaqGadgetAccess(
        IContentAccessEvaluator contentAccessEvaluator,
        IPrincipalAccessor principalAccessor,
        IEnumerable<IContentLockEvaluator> contentLockEvaluators)
    {
        _contentAccessEvaluator = contentAccessEvaluator;
        _principalAccessor = principalAccessor;
        _contentLockEvaluators = contentLockEvaluators;
    }

    public bool CanEdit(IContent content)
        => _contentAccessEvaluator.HasAccess(content, _principalAccessor.Principal, AccessLevel.Edit);

    public bool CanCreateIn(IContent parent)
        => _contentAccessEvaluator.HasAccess(parent, _principalAccessor.Principal, AccessLevel.Create);

    public bool CanWrite(IContent content)
        => CanEdit(content) && !IsReadOnlyVersion(content) && !IsLockedByAnotherEditor(content);

    public bool CanReadPublished(IContent content)
        => content is IVersionable { Status: VersionStatus.Published }
            && _contentAccessEvaluator.HasAccess(content, _principalAccessor.Principal, AccessLevel.Read);

    /// <summary>
    /// Checked-in, delayed-publish and awaiting-approval versions are read-only; content that is
    /// not versionable never is.
    /// </summary>
    internal static bool IsReadOnlyVersion(IContent content)
        => content is IVersionable { Status: VersionStatus.CheckedIn or VersionStatus.DelayedPublish or VersionStatus.AwaitingApproval };

    /// <summary>
    /// Content counts as locked when any evaluator reports a lock whose owner differs from the
    /// current name, ignoring case. With no evaluators it is never locked, and with no user name
    /// any lock counts as another user's.
    /// </summary>
    private bool IsLockedByAnotherEditor(IContent content)
    {
        if (_contentLockEvaluators == null)
        {
            return false;
        }

        string userName = _principalAccessor.Principal?.Identity?.Name;
        return _contentLockEvaluators.Select(evaluator => evaluator.IsLocked(content.ContentLink))
            .Any(contentLock => contentLock != null
                && !string.Equals(contentLock.LockedBy, userName, StringComparison.OrdinalIgnoreCase));
    }
}
