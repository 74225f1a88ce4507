/*
 * Carries the client email and the optional login and linked customer ids for one request.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

public sealed record GoogleAdsRequestContext(
    string ClientEmail,
    string? LoginCustomerId = null,
    string? LinkedCustomerId = null);
