/*
 * Names one piece of request data that a chat tool needs at execution time (stored by the tool's
 * StoreAdditionalData when the chat request arrives).
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed record ChatToolContextDataKey(string Name);
