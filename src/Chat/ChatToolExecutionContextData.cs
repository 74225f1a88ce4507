/*
 * The request data that chat tools stored when the chat request arrived, kept with the queued work
 * so tools can read it later on the background worker.
 */
using System.Collections.Immutable;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class ChatToolExecutionContextData
{
    public static readonly ChatToolExecutionContextData Empty = new(ImmutableDictionary<ChatToolContextDataKey, string>.Empty);

    private readonly ImmutableDictionary<ChatToolContextDataKey, string> _values;

    internal ChatToolExecutionContextData(ImmutableDictionary<ChatToolContextDataKey, string> values) => _values = values;

    public bool TryGetValue(ChatToolContextDataKey key, out string? value) => _values.TryGetValue(key, out value);

    public bool Contains(ChatToolContextDataKey key) => _values.ContainsKey(key);
}
