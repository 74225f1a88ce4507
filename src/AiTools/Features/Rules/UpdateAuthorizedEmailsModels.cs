/*
 * Body and reply of RuleController.UpdateSeats: the e-mail addresses allowed to use the licensed
 * features, sent as the payload of the licence's "AuthorizedEmails" rule, and the licence the
 * licensing service answers with.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.Licensing;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Rules;

public class UpdateAuthorizedEmailsRequest
{
    public List<string> AuthorizedEmails { get; set; } = [];
}

public class UpdateAuthorizedEmailsResponse : ResultDataResponse<License>
{
}
