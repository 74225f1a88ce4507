/*
 * Collects the request data that chat tools store from the HTTP request (IChatTool.StoreAdditionalData).
 */
using System.Collections.Immutable;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class ChatToolExecutionContextDataBuilder
{
    private readonly ImmutableDictionary<ChatToolContextDataKey, string>.Builder _values =
        ImmutableDictionary.CreateBuilder<ChatToolContextDataKey, string>();

    public void Set(ChatToolContextDataKey key, string value) => _values[key] = value;

    public ChatToolExecutionContextData Build()
        => _values.Count == 0 ? ChatToolExecutionContextData.Empty : new ChatToolExecutionContextData(_values.ToImmutable());
}
