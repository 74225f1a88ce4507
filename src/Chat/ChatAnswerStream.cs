/*
 * Mirrors one execution's answer text into the chat execution queue while keeping a local copy of
 * what was sent. That copy lets later calls tell whether the queue needs an appended delta, a
 * reset to empty, or a full replacement.
 */
using System;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class ChatAnswerStream
{
    private readonly ChatExecutionQueue _queue;
    private readonly Guid _chatId;
    private readonly Guid _executionId;
    private readonly StringBuilder _streamed;

    public ChatAnswerStream(ChatExecutionQueue queue, Guid chatId, Guid executionId)
    {
        _queue = queue;
        _chatId = chatId;
        _executionId = executionId;
        _streamed = new StringBuilder();
    }

    public void Append(string delta)
    {
        // Null or empty deltas are dropped, so neither the local copy nor the queue changes.
        if (string.IsNullOrEmpty(delta))
        {
            return;
        }

        _streamed.Append(delta);
        _queue.AppendTextDelta(_chatId, _executionId, delta);
    }

    public void Discard()
    {
        // If nothing was streamed, there is nothing in the queue to clear.
        if (_streamed.Length == 0)
        {
            return;
        }

        _streamed.Clear();
        _queue.ReplaceStreamingText(_chatId, _executionId, string.Empty);
    }

    public void MarkContextCompacted()
    {
        _queue.RecordContextCompaction(_chatId, _executionId);
    }

    public void Complete(string acceptedAnswer)
    {
        var answer = acceptedAnswer ?? string.Empty;
        // Nothing was streamed, so the whole answer goes out as one delta; a null answer becomes
        // an empty one first.
        if (_streamed.Length == 0)
        {
            _queue.AppendTextDelta(_chatId, _executionId, answer);
        }
        else if (!string.Equals(_streamed.ToString(), answer, StringComparison.Ordinal))
        {
            _queue.ReplaceStreamingText(_chatId, _executionId, answer);
        }

        // The local copy now equals the answer, so a second Complete with the same non-empty text
        // sends nothing.
        _streamed.Clear().Append(answer);
    }
}
