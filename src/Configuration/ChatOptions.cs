/*
 * Chat limits and their validation. ChatOptions holds caps on conversations, per-user storage,
 * concurrency, stream subscribers, send rate, tool output, AI, compaction and tool calls, answer
 * length, timeouts and worker count. ChatOptionsValidator checks the Chat section of
 * DorvatixOptions and collects every broken rule into one result, rather than stopping at the
 * first.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.Chat;
using Microsoft.Extensions.Options;

namespace Dorvatix.CMS.AiAssistant.Configuration;

public sealed class ChatOptions
{
    /// <summary>
    /// Off by default, so chat stays disabled unless configuration turns it on.
    /// </summary>
    public bool Enabled { get; set; }
    public int MaximumConversations { get; set; } = 1000;
    public int MaximumConversationCharacters { get; set; } = 1_000_000;
    public int MaximumStoredItemsPerUser { get; set; } = 20_000;
    public int MaximumActiveExecutionsPerUser { get; set; } = 1;
    public int MaximumStreamSubscribersPerUser { get; set; } = 10;
    public int MaximumSendsPerUserPerMinute { get; set; } = 20;
    public int MaximumToolOutputLength { get; set; } = 20_000;
    public ChatMode Mode { get; set; } = ChatMode.Restricted;
    public bool StreamingEnabled { get; set; } = true;
    public int MaximumStreamSubscribers { get; set; } = 100;
    public int MaximumStreamSubscribersPerChat { get; set; } = 10;
    public int CompactionThreshold { get; set; } = 80_000;
    public int ContextSafetyMarginTokens { get; set; } = 2_048;
    public int MaximumAiCalls { get; set; } = 6;
    public int MaximumCompactionCalls { get; set; } = 1;
    public int MaximumToolCalls { get; set; } = 10;
    public int MaximumAnswerLength { get; set; } = 20_000;
    /// <summary>
    /// The default of 5 is also the validator's upper bound, so this can only be lowered.
    /// </summary>
    public int OperationTimeoutMinutes { get; set; } = 5;
    public int QueueWaitTimeoutMinutes { get; set; } = 5;
    public int WorkerCount { get; set; } = 2;
}

internal sealed class ChatOptionsValidator : IValidateOptions<DorvatixOptions>
{
    /// <summary>
    /// Each rule appends its own message; the rules do not depend on each other's results except
    /// the subscriber cross-check.
    /// </summary>
    public ValidateOptionsResult Validate(string name, DorvatixOptions options)
    {
        // The default is an instance, but the setter accepts null, and every check below reads its
        // members, so null fails on its own first.
        if (options.Chat is null)
        {
            return ValidateOptionsResult.Fail("Dorvatix:Chat must be configured.");
        }

        var failures = new List<string>();
        var chat = options.Chat;

        if (chat.MaximumConversations < 1)
        {
            failures.Add("Dorvatix:Chat:MaximumConversations must be greater than zero.");
        }

        // The value must exceed the 12000-character message limit named in the error, so 12000
        // itself fails and 12001 passes.
        if (chat.MaximumConversationCharacters <= ChatConstants.MaxMessageLength)
        {
            failures.Add("Dorvatix:Chat:MaximumConversationCharacters must be greater than the 12000-character message limit.");
        }

        // Inclusive range: 64 and 100000 pass, while 63 and 100001 fail.
        if (chat.MaximumStoredItemsPerUser is < ChatConstants.ReservedItemsPerExecution or > ChatConstants.MaximumStoredItemsTotal)
        {
            failures.Add("Dorvatix:Chat:MaximumStoredItemsPerUser must be between 64 and 100000.");
        }

        if (chat.MaximumActiveExecutionsPerUser is < 1 or > 100)
        {
            failures.Add("Dorvatix:Chat:MaximumActiveExecutionsPerUser must be between 1 and 100.");
        }

        if (chat.MaximumStreamSubscribersPerUser < 1)
        {
            failures.Add("Dorvatix:Chat:MaximumStreamSubscribersPerUser must be greater than zero.");
        }

        if (chat.MaximumSendsPerUserPerMinute < 1)
        {
            failures.Add("Dorvatix:Chat:MaximumSendsPerUserPerMinute must be greater than zero.");
        }

        if (chat.MaximumToolOutputLength < 1_000)
        {
            failures.Add("Dorvatix:Chat:MaximumToolOutputLength must be at least 1000.");
        }

        // The range is 1 to 5 inclusive, so a value of 6 fails even though longer operations might
        // otherwise be wanted.
        if (chat.OperationTimeoutMinutes is < 1 or > 5)
        {
            failures.Add("Dorvatix:Chat:OperationTimeoutMinutes must be between 1 and 5.");
        }

        if (chat.QueueWaitTimeoutMinutes < 1)
        {
            failures.Add("Dorvatix:Chat:QueueWaitTimeoutMinutes must be greater than zero.");
        }

        if (chat.MaximumStreamSubscribers < 1)
        {
            failures.Add("Dorvatix:Chat:MaximumStreamSubscribers must be greater than zero.");
        }

        if (chat.MaximumStreamSubscribersPerChat < 1)
        {
            failures.Add("Dorvatix:Chat:MaximumStreamSubscribersPerChat must be greater than zero.");
        }

        // This cross-check only runs when both values passed their own checks, so a zero or
        // negative value reports only its own error. For example, 10 per chat with 5 overall
        // fails, while 10 and 10 passes.
        if (chat.MaximumStreamSubscribers >= 1 && chat.MaximumStreamSubscribersPerChat >= 1 && chat.MaximumStreamSubscribersPerChat > chat.MaximumStreamSubscribers)
        {
            failures.Add("Dorvatix:Chat:MaximumStreamSubscribersPerChat cannot be greater than Dorvatix:Chat:MaximumStreamSubscribers.");
        }

        if (chat.WorkerCount is < 1 or > 100)
        {
            failures.Add("Dorvatix:Chat:WorkerCount must be between 1 and 100.");
        }

        if (chat.CompactionThreshold < 1)
        {
            failures.Add("Dorvatix:Chat:CompactionThreshold must be greater than zero.");
        }

        // Zero is allowed for the safety margin, compaction calls and tool calls, unlike AI calls
        // and answer length, which need at least one.
        if (chat.ContextSafetyMarginTokens < 0)
        {
            failures.Add("Dorvatix:Chat:ContextSafetyMarginTokens cannot be negative.");
        }

        if (chat.MaximumAiCalls < 1)
        {
            failures.Add("Dorvatix:Chat:MaximumAiCalls must be greater than zero.");
        }

        if (chat.MaximumCompactionCalls < 0)
        {
            failures.Add("Dorvatix:Chat:MaximumCompactionCalls cannot be negative.");
        }

        if (chat.MaximumToolCalls < 0)
        {
            failures.Add("Dorvatix:Chat:MaximumToolCalls cannot be negative.");
        }

        if (chat.MaximumAnswerLength < 1)
        {
            failures.Add("Dorvatix:Chat:MaximumAnswerLength must be greater than zero.");
        }

        // Fail with the whole list reports every broken rule at once.
        return failures.Count == 0 ? ValidateOptionsResult.Success : ValidateOptionsResult.Fail(failures);
    }
}
