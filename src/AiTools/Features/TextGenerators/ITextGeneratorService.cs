/*
 * Runs AI text generation for the current user as live tasks. GenerateTextAsync produces text and
 * writes it, GetStatusesAsync reports live task states for a page, site or language context, and
 * StopTextGeneratorAsync stops a matching task. The generation input carries UI identifiers for
 * live task updates. The stop input describes the generation context and is used to find the task.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.TextGenerators;

/// <summary>
/// A generation can end in two ways: the token passed to GenerateTextAsync is cancelled, or
/// StopTextGeneratorAsync is called from a separate request with a context that matches it.
/// </summary>
public interface ITextGeneratorService
{
    /// <summary>
    /// Returns live text generator statuses for the currently authenticated user.
    /// </summary>
    /// <param name="input">Optional page, site, or language filters used to map statuses to the current generation context.</param>
    /// <param name="cancellationToken">Used to cancel the in-flight status request if the client disconnects or the caller stops waiting.</param>
    Task<GetTextGeneratorStatusesResponse> GetStatusesAsync(GetTextGeneratorStatusesInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates AI text and writes the result using the requested write operation for the selected locale and properties.
    /// </summary>
    /// <param name="input">Generation request including content, mode, locale, properties, and UI identifiers used for live task updates.</param>
    /// <param name="cancellationToken">Used to cancel generation if the client disconnects or the caller stops waiting.</param>
    Task<GenerateTextResponse> GenerateTextAsync(GenerateTextInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stops a matching live text generation task for the currently authenticated user.
    /// </summary>
    /// <param name="input">Generation context used to identify the task and its corresponding generated output.</param>
    /// <param name="cancellationToken">Used to cancel the stop request if the client disconnects or the caller stops waiting.</param>
    Task<StopTextGeneratorResponse> StopTextGeneratorAsync(StopTextGeneratorInput input, CancellationToken cancellationToken = default);
}
