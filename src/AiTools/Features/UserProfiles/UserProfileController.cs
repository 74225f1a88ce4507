/*
 * Returns the signed-in user's profile with a role of Administrators or Editors, decided by
 * whether the user passes the add-on's admin authorization policy; id, name and email come from
 * PrincipalHelpers, wrapped in a success response.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.UserProfiles
{
    public class UserProfileController : AiToolsApiControllerBase
    {
        private readonly IAuthorizationService _authorizationService;

        public UserProfileController(IAuthorizationService authorizationService)
        {
            _authorizationService = authorizationService;
        }

        [HttpGet]
        public async Task<ActionResult<GetUserProfileResponse>> Get()
        {
            // Every caller who is not an administrator, anonymous ones included, is reported as
            // Editors.
            var isAdmin = await this.IsAdminAsync();
            var role = isAdmin
                ? "Administrators"
                : "Editors";

            var model = new UserProfileModel(role)
            {
                UserId = PrincipalHelpers.GetUserId(),
                Username = PrincipalHelpers.GetUsername(),
                Email = PrincipalHelpers.GetEmail()
            };

            var response = new GetUserProfileResponse()
            {
                IsSuccess = true,
                Data = model
            };

            return response.ToActionResult(this);
        }

        private async Task<bool> IsAdminAsync()
        {
            // Anonymous requests answer false without evaluating the policy.
            if (User.Identity == null || !User.Identity.IsAuthenticated)
            {
                return false;
            }

            var adminResult = await _authorizationService.AuthorizeAsync(User, "Dorvatix.CMS.AiAssistant.Admin");
            return adminResult.Succeeded;
        }
    }
}
