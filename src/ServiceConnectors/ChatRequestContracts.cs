/*
 * Estimates a chat request's input tokens by counting UTF-8 bytes, four to a token rounded up,
 * plus fixed overheads per item, tool output and tool. Every provider and model resolves to one
 * shared estimator. When a usage baseline from an earlier request still matches, the result is the
 * baseline's reported input tokens plus the cost of only the newly appended items. If the previous
 * response's items are all present, its reported output tokens replace a recount of their content.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

internal sealed class ChatInputTokenEstimatorResolver : IChatInputTokenEstimatorResolver
{
    static readonly IChatInputTokenEstimator Estimator = new Utf8ByteChatInputTokenEstimator();

    /// <summary>
    /// Example: provider "OpenAI" and model "Model-A" give "openai:Model-A", since only the
    /// provider is lowercased.
    /// </summary>
    internal static string GetModelKey(string provider, string model) =>
        provider.ToLowerInvariant() + ":" + model;

    public IChatInputTokenEstimator Resolve(string provider, string model) => Estimator;
}

internal sealed class Utf8ByteChatInputTokenEstimator : IChatInputTokenEstimator
{
    const int BytesPerToken = 4;
    const int ReasoningPayloadTokenDivisor = 4;
    public string EstimatorId => "utf8-bytes-v1";

    public AiChatInputEstimate Estimate(AiChatRequest request, AiChatUsageBaseline baseline, string modelKey)
    {
        var customWeightedUnits = new[] { request.Instructions, request.RepairInstructions }.Sum(Count);
        foreach (var item in request.Items)
        {
            customWeightedUnits += CountItem(item);
        }

        long toolOutputWeightedUnits = 0;
        foreach (var output in request.ToolOutputs)
        {
            // The 8 and the 16 are fixed per-entry overheads added on top of the byte-based
            // counts.
            toolOutputWeightedUnits += Count(output.CallId) + Count(output.Output) + 8;
        }

        customWeightedUnits += toolOutputWeightedUnits;

        foreach (var tool in request.Tools)
        {
            customWeightedUnits += Count(tool.Name) + Count(tool.Description)
                + Count(JsonSerializer.Serialize(tool.Parameters)) + 16;
        }

        // The full count is capped at int.MaxValue, and it is reported as the custom estimate even
        // when the baseline path replaces inputTokens.
        var customInputTokens = (int)Math.Min(int.MaxValue, customWeightedUnits);
        var inputTokens = customInputTokens;
        long incrementalOutputTokens = 0;
        if (CanExtendBaseline(request, baseline))
        {
            // The delta is the items after the prefix the baseline already covered, which
            // CanExtendBaseline has proven unchanged.
            var delta = request.Items.Skip(baseline.InputItemIds.Count).ToList();
            var outputIds = delta
                .Where(item => !string.IsNullOrEmpty(baseline.OutputResponseId)
                               && item.ResponseId == baseline.OutputResponseId)
                .ToHashSet();
            // Example: baseline 1000 input and 50 output tokens, two visible output items with 11
            // overhead units each, and one new item costing 20 give 1000 + 22 + 20 + 50 = 1092.
            var producedResponseVisible = baseline.OutputItemCount > 0 && outputIds.Count == baseline.OutputItemCount;
            long incrementalWeightedUnits = toolOutputWeightedUnits;
            foreach (var item in delta)
            {
                incrementalWeightedUnits += producedResponseVisible && outputIds.Contains(item)
                    ? CountItemOverhead(item)
                    : CountItem(item);
            }

            if (producedResponseVisible)
            {
                incrementalOutputTokens = baseline.OutputTokens;
                incrementalWeightedUnits += incrementalOutputTokens;
            }

            inputTokens = (int)Math.Clamp(
                baseline.InputTokens + incrementalWeightedUnits,
                0,
                int.MaxValue);
        }

        return new AiChatInputEstimate(
            inputTokens,
            customInputTokens,
            modelKey,
            EstimatorId,
            incrementalOutputTokens);
    }

    /// <summary>
    /// Extending requires the same estimator id, identical instruction and tool fingerprints, and
    /// the baseline's item ids as an in-order prefix of the request's. Any earlier edit therefore
    /// forces a full recount.
    /// </summary>
    bool CanExtendBaseline(AiChatRequest request, AiChatUsageBaseline? baseline) =>
        baseline is not null
        && baseline.Estimator == EstimatorId
        && baseline.InputItemIds is not null
        && baseline.RequestDefinitionFingerprint == ChatInputTokenEstimators.GetRequestDefinitionFingerprint(request)
        && request.Items.Count >= baseline.InputItemIds.Count
        && Enumerable.Range(0, baseline.InputItemIds.Count)
            .All(index => request.Items[index].Id == baseline.InputItemIds[index]);

    long CountItem(AiChatConversationItem item) =>
        CountItemOverhead(item) + Count(item.Text) + Count(item.CallId) + Count(item.Name)
        + Count(item.Arguments) + Count(item.Output) + CountRawJson(item);

    long CountItemOverhead(AiChatConversationItem item) => Count(item.Role) + 8;

    long CountRawJson(AiChatConversationItem item)
    {
        // Example: a 100-byte reasoning payload counts as 25 units, which becomes 7 after dividing
        // by four and rounding up.
        var length = Count(item.RawJson);
        // A reasoning item's payload is an opaque blob rather than text, so it is counted at a reduced rate.
        return item.Type == "reasoning" ? (length + ReasoningPayloadTokenDivisor - 1) / ReasoningPayloadTokenDivisor : length;
    }

    /// <summary>
    /// This is ceiling division, so 1–4 bytes make one token and 5 make two. Multi-byte characters
    /// count by their encoded length.
    /// </summary>
    static long Count(string? value) =>
        string.IsNullOrEmpty(value) ? 0 : (Encoding.UTF8.GetByteCount(value) + BytesPerToken - 1) / BytesPerToken;
}
