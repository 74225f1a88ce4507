/*
 * What a chat tool runs with: the CMS site the chat belongs to, the signed-in editor, the page the
 * editor attached to the message (if any) and the request data the tools stored.
 */
using System.Security.Claims;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed record ChatToolExecutionContext(
    Guid SiteDefinitionId,
    ClaimsPrincipal Principal,
    ChatPageContextRequest? PageContext,
    ChatToolExecutionContextData Data);
