/*
 * Account model whose string fields start as empty strings.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

public record GoogleAnalyticsAccountModel
{
    public GoogleAnalyticsAccountModel()
    {
        Email = string.Empty;
        Account = string.Empty;
        DisplayName = string.Empty;
    }

    public string Email { get; set; }
    public string Account { get; set; }
    /// <summary>
    /// Removes "accounts/", so "accounts/42" gives "42"; a null or empty Account gives an empty
    /// string.
    /// </summary>
    public string AccountId => string.IsNullOrEmpty(Account) ? string.Empty : Account.Replace("accounts/", "");
    public string DisplayName { get; set; }
}
