/*
 * Names the response that carries a UserProfileModel.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.UserProfiles
{
    public class GetUserProfileResponse : ResultDataResponse<UserProfileModel>
    {
    }
}
