/*
 * Lists AI chat services with the referring domains that identify each one, and flattens all of
 * those domains into a single list. Each definition matches a source host either exactly or as a
 * subdomain, ignoring case.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

internal static class AiTrafficSources
{
    /// <summary>
    /// The resolver takes the first definition that matches, so the order of entries decides which
    /// name wins if a host fits more than one.
    /// </summary>
    public static IReadOnlyCollection<AiTrafficSourceDefinition> KnownAiSources { get; } =
    [
        new("ChatGPT", ["chatgpt.com", "chat.openai.com"]),
        new("Gemini", ["gemini.google.com"]),
        new("Claude", ["claude.ai", "claude.com"]),
        new("Copilot", ["copilot.microsoft.com", "edgeservices.bing.com"]),
        new("Meta AI", ["meta.ai"]),
        new("Grok", ["grok.com"]),
        new("DeepSeek", ["chat.deepseek.com"]),
        new("Qwen", ["chat.qwen.ai", "qwen.ai"]),
        new("Kimi", ["kimi.com", "kimi.moonshot.cn"]),
        new("Z.ai", ["chat.z.ai", "z.ai"]),
        new("MiniMax", ["agent.minimax.io"]),
        new("Perplexity", ["perplexity.ai"]),
        new("Mistral", ["chat.mistral.ai"]),
        new("Cohere Coral", ["coral.cohere.com"]),
        new("ERNIE", ["yiyan.baidu.com", "wenxiaoyan.com"]),
        new("Yuanbao", ["yuanbao.tencent.com"]),
        new("Doubao", ["doubao.com"]),
        new("Character.AI", ["character.ai", "beta.character.ai"]),
        new("Anthropic", ["anthropic.com"]),
        new("Vertex AI", ["vertexai.google.com"]),
        new("DeepMind", ["deepmind.com"]),
        new("Google ML", ["ml.googleapis.com"]),
        new("Adobe Firefly", ["firefly.adobe.com"]),
        new("D-ID", ["d-id.com"]),
        new("Synthesia", ["synthesia.io"]),
        new("Hugging Face", ["huggingface.co"]),
        new("SAP AI", ["sap.ai"])
    ];

    /// <summary>
    /// Built once from KnownAiSources, keeping their order and repeats. For example, both
    /// "chat.qwen.ai" and "qwen.ai" appear.
    /// </summary>
    public static IReadOnlyCollection<string> Domains { get; } =
        KnownAiSources.SelectMany(source => source.Domains).ToArray();
}

internal sealed record AiTrafficSourceDefinition(string Name, IReadOnlyCollection<string> Domains)
{
    public bool Matches(string source) =>
        Domains.Any(domain =>
            string.Equals(source, domain, StringComparison.OrdinalIgnoreCase) ||
            source.EndsWith($".{domain}", StringComparison.OrdinalIgnoreCase));
}
