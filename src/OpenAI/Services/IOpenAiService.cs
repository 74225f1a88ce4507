/*
 * Joins the completion and chat completion services and reports whether the service is configured.
 */
namespace Dorvatix.CMS.AiAssistant.OpenAI.Services;

public interface IOpenAiService : ICompletionService, IChatCompletionService
{
    bool IsConfigured { get; }
}
