/*
 * Runs every text-suggestion path through one pipeline: check read access to the target content,
 * check licences, resolve the AI connector, build the request model, turn it into a prompt context
 * and hand that to the connector. GeneratePromptTextAsync stops after rendering the prompt and
 * lets exceptions escape. The streaming, async and blocking suggestion methods catch every
 * failure, log it and report it as output instead. The connector must be resolved before the
 * bring-your-own-AI licence check, which takes it as input. The internal overload starts from a
 * prepared context and only resolves and calls the connector.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

/// <summary>
/// Service for suggesting and generating text using AI.
/// Handles both streaming and non-streaming text suggestions with license validation.
/// </summary>
public sealed class TextSuggestionService(
    IAiServiceConnectorResolver serviceConnectorResolver,
    IPromptContextBuilder promptContextBuilder,
    IPromptRenderer promptRenderer,
    AiRequestModelBuilder modelBuilder,
    LicenseValidator licenseValidator,
    SuggestTextContentAccessGuard contentAccessGuard)
{
    private readonly IAiServiceConnectorResolver _serviceConnectorResolver = serviceConnectorResolver;
    private readonly IPromptContextBuilder _promptContextBuilder = promptContextBuilder;
    private readonly IPromptRenderer _promptRenderer = promptRenderer;
    private readonly AiRequestModelBuilder _modelBuilder = modelBuilder;
    private readonly LicenseValidator _licenseValidator = licenseValidator;
    private readonly SuggestTextContentAccessGuard _contentAccessGuard = contentAccessGuard;

    /// <summary>
    /// Created on first use and then reused for every later log call.
    /// </summary>
    private ILogger _logger;
    private ILogger Logger => _logger ??= LogManager.GetLogger(typeof(TextSuggestionService));

    /// <summary>
    /// Builds the final AI request text without executing the call against the target AI connector.
    /// </summary>
    /// <param name="suggestTextRequest">The request describing the source text, target content, and instruction.</param>
    /// <returns>The final request text that would be sent to the AI connector.</returns>
    /// <exception cref="CmsPermissionException">Thrown when the user cannot suggest AI text for the target content.</exception>
    public async Task<string> GeneratePromptTextAsync(SuggestTextRequest suggestTextRequest)
    {
        // No licence check runs on this path, so a prompt preview depends only on the access guard
        // and the builders.
        _contentAccessGuard.EnsureCanRead(suggestTextRequest);

        // Passed explicitly without source validation (no image load, blank source allowed); the
        // suggestion methods below rely on the builder's default instead.
        var aiRequestModel = await _modelBuilder.BuildAiRequestModelAsync(suggestTextRequest, validateSourceContent: false);
        var promptContext = _promptContextBuilder.BuildPromptContext(aiRequestModel);

        // The rendered text is the result; nothing is sent to a connector on this path.
        return _promptRenderer.Render(promptContext, renderForDisplay: true);
    }

    /// <summary>
    /// Generates text suggestions as a stream and writes the response to the HTTP response.
    /// </summary>
    /// <param name="httpResponse">The HTTP response to write the streamed text to.</param>
    /// <param name="suggestTextRequest">The request containing instructions and source content.</param>
    /// <param name="cancellationToken">Token used to cancel the request, such as when the client disconnects.</param>
    public async Task SuggestTextAsStreamAsync(HttpResponse httpResponse,
        SuggestTextRequest suggestTextRequest,
        CancellationToken cancellationToken = default)
    {
        // Taken before the try so the catch can write the error into the same body the connector
        // writes to.
        var outputStream = httpResponse.Body;

        try
        {
            // The access guard runs before any licence lookup or connector resolution.
            _contentAccessGuard.EnsureCanRead(suggestTextRequest);

            await _licenseValidator.EnsureAuthorizedUsersFeatureAsync(PrincipalHelpers.GetEmailOrUsername());

            var serviceConnector = await _serviceConnectorResolver.ResolveAsync();
            // Needs the resolved connector, which is why resolution comes first.
            await _licenseValidator.EnsureBringYourOwnAiFeatureAsync(serviceConnector);

            var aiRequestModel = await _modelBuilder.BuildAiRequestModelAsync(suggestTextRequest);
            var promptContext = _promptContextBuilder.BuildPromptContext(aiRequestModel);

            // The connector writes its output straight into httpResponse; this method returns
            // nothing.
            await serviceConnector.SuggestTextAsStreamAsync(httpResponse, promptContext, cancellationToken);
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            // Every exception, cancellation included, is logged as an error, and its message is
            // written into the response body instead of being thrown. The returned task therefore
            // completes normally.
            await StreamHelpers.WriteErrorMessageToStreamAsync(outputStream, ex.Message);
        }
    }

    /// <summary>
    /// Generates text suggestions or content based on the specified request.
    /// </summary>
    /// <param name="suggestTextRequest">The request containing instructions and source content.</param>
    /// <param name="cancellationToken">Token used to cancel the request before or while text is being generated.</param>
    /// <param name="isLanguageManagerRequest">Indicates whether the request comes from the Language Manager UI.</param>
    /// <returns>The suggested text from the AI service.</returns>
    public async Task<SuggestTextResponse> SuggestTextAsync(SuggestTextRequest suggestTextRequest,
        CancellationToken cancellationToken = default, bool isLanguageManagerRequest = false)
    {
        try
        {
            // Same order of checks as the streaming path, plus one extra licence step for
            // language-manager calls.
            _contentAccessGuard.EnsureCanRead(suggestTextRequest);

            await _licenseValidator.EnsureAuthorizedUsersFeatureAsync(PrincipalHelpers.GetEmailOrUsername());
            
            if (isLanguageManagerRequest)
            {
                // Only callers that pass isLanguageManagerRequest need this licence.
                await _licenseValidator.EnsureLanguageManagerFeatureAsync();
            }

            var serviceConnector = await _serviceConnectorResolver.ResolveAsync();
            await _licenseValidator.EnsureBringYourOwnAiFeatureAsync(serviceConnector);

            var aiRequestModel = await _modelBuilder.BuildAiRequestModelAsync(suggestTextRequest);
            var promptContext = _promptContextBuilder.BuildPromptContext(aiRequestModel);

            // The connector's response is returned as it is, including any error it reports.
            return await serviceConnector.SuggestTextAsync(promptContext, cancellationToken);
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            // Any exception, from the guard, the licences, the builder or the connector, becomes a
            // response with status 500 and the exception message. Callers test IsSuccess rather
            // than catch.
            return new SuggestTextResponse
            {
                HttpStatusCode = HttpStatusCode.InternalServerError,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Synchronously generates text suggestions or content based on the specified request.
    /// </summary>
    /// <param name="suggestTextRequest">The request containing instructions and source content.</param>
    /// <param name="cancellationToken">Token used to cancel the text generation.</param>
    /// <returns>The suggested text from the AI service.</returns>
    public SuggestTextResponse SuggestText(SuggestTextRequest suggestTextRequest,
        CancellationToken cancellationToken = default)
    {
        try
        {
            _contentAccessGuard.EnsureCanRead(suggestTextRequest);

            // Each async step is blocked on with GetAwaiter().GetResult(). This rethrows the
            // original exception rather than an AggregateException, so the catch logs the same
            // message as the async path would.
            _licenseValidator.EnsureAuthorizedUsersFeatureAsync(PrincipalHelpers.GetEmailOrUsername()).GetAwaiter()
                .GetResult();
            // Unlike SuggestTextAsync, this method checks the language-manager licence on every
            // call.
            _licenseValidator.EnsureLanguageManagerFeatureAsync().GetAwaiter().GetResult();

            // Uses the resolver's synchronous Resolve instead of ResolveAsync.
            var serviceConnector = _serviceConnectorResolver.Resolve();
            _licenseValidator.EnsureBringYourOwnAiFeatureAsync(serviceConnector).GetAwaiter().GetResult();

            var aiRequestModel = _modelBuilder.BuildAiRequestModelAsync(suggestTextRequest).GetAwaiter().GetResult();
            var promptContext = _promptContextBuilder.BuildPromptContext(aiRequestModel);

            return serviceConnector.SuggestTextAsync(promptContext, cancellationToken).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return new SuggestTextResponse
            {
                HttpStatusCode = HttpStatusCode.InternalServerError,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Generates text suggestions from a prepared request.
    /// </summary>
    /// <param name="promptContext">The complete product-owned context to send to the AI connector.</param>
    /// <param name="cancellationToken">Token used to cancel the text generation.</param>
    /// <returns>The suggested text from the AI service.</returns>
    internal async Task<SuggestTextResponse> SuggestTextAsync(PromptContext promptContext,
        CancellationToken cancellationToken = default)
    {
        // No access guard and no licence checks run here. The caller supplies a finished prompt
        // context, and only the connector call and its errors are handled.
        try
        {
            var serviceConnector = await _serviceConnectorResolver.ResolveAsync();

            return await serviceConnector.SuggestTextAsync(promptContext, cancellationToken);
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return new SuggestTextResponse
            {
                HttpStatusCode = HttpStatusCode.InternalServerError,
                ErrorMessage = ex.Message
            };
        }
    }
}
