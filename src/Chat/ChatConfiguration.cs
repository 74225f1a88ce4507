using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

/// <summary>
/// Configures and bootstraps the browser chat connection.
/// </summary>
public sealed class ChatConfiguration : ChatUsageResponse
{
    /// <summary>
    /// True when the site can send chat requests.
    /// </summary>
    public bool Available { get; set; }

    /// <summary>
    /// Whether browser clients use streamed events for live output.
    /// </summary>
    public bool StreamingEnabled { get; set; }

    /// <summary>
    /// Error code the browser reacts on.
    /// </summary>
    public string ErrorCode { get; set; }

    /// <summary>
    /// Anti-forgery token to use on chat requests.
    /// </summary>
    public string RequestToken { get; set; }

    /// <summary>
    /// Request header that carries the RequestToken value.
    /// </summary>
    public string HeaderName { get; set; } = "RequestVerificationToken";
}
