/*
 * Carries the profile returned by the user profile endpoint; the role is required at construction,
 * while id, name and email may be null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.UserProfiles
{
    public class UserProfileModel
    {
        public UserProfileModel(string role)
        {
            Role = role;
        }

        public string Role { get; set; }
        public string? UserId { get; set; }
        public string? Username { get; set; }
        public string? Email { get; set; }
    }
}
