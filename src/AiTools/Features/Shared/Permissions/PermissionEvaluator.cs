/*
 * Decides whether a user may act on content. Both edit rights on the content's language branch and
 * Publish access on the content itself are required.
 */
using System.Security.Principal;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions
{
    public class PermissionEvaluator : IPermissionEvaluator
    {
        private readonly IPrincipalAccessor _principalAccessor;
        private readonly IContentAccessEvaluator _contentAccessEvaluator;
        private readonly ILanguageBranchRepository _languageBranchRepository;

        public PermissionEvaluator(IPrincipalAccessor principalAccessor, IContentAccessEvaluator contentAccessEvaluator, ILanguageBranchRepository languageBranchRepository)
        {
            _principalAccessor = principalAccessor;
            _contentAccessEvaluator = contentAccessEvaluator;
            _languageBranchRepository = languageBranchRepository;
        }

        /// <summary>
        /// Uses the current principal when none is given. The language-branch check runs first and
        /// short-circuits the content access check.
        /// </summary>
        public bool HasPermission(IContent ownerContent, IPrincipal? principal = null)
        {
            var lang = ownerContent.LanguageBranch();
            // this happens for list blocks, page modules and root pages for instance
            if (lang is null)
            {
                return true;
            }

            var branch = _languageBranchRepository.Load(lang);

            principal ??= _principalAccessor.Principal;

            // Publish level is demanded, so an editor with only Edit access on the content gets
            // false.
            return branch.QueryEditAccessRights(principal) && _contentAccessEvaluator.HasAccess(ownerContent, principal, AccessLevel.Publish);
        }
    }
}
