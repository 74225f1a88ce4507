/*
 * Streams AI text suggestions to the HTTP caller and builds preview prompts. The constructor
 * resolves the service base address once from the configured environment and throws if it is not
 * an absolute URI. GenerateTextAsync marks the response as an event stream and builds the request
 * through the model builder. It posts the request with the API key and current user, then copies
 * the upstream body to the response chunk by chunk. Failures inside that flow are written to the
 * response stream as messages rather than thrown. GeneratePrompt returns custom text or a
 * '#'-prefixed built prompt, cut to the maximum length.
 */
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Text.Json;

using Dorvatix.CMS.AiAssistant.Configuration;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Microsoft.Extensions.Options;
using System.ComponentModel.DataAnnotations;
using EPiServer.Security;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public class TextSuggestionService
{
	/// <summary>
	/// Longer prompts are cut to exactly this many characters by TruncatePrompt.
	/// </summary>
	private const int _promptMaxLength = 2000;
	private const string _serviceApiErrorMessage = "An error occurred while attempting to connect to the AI service.";

	private readonly AiAssistantOptions _aiAssistantOptions;
	private readonly ILogger<TextSuggestionService> _logger;
	private readonly IHttpClientFactory _httpClientFactory;
	private readonly ITextSuggestionModelBuilder _modelBuilder;
	private readonly Uri _baseAddressUri;

	public TextSuggestionService(ILoggerFactory loggerFactory, IHttpClientFactory httpClientFactory,
		IOptions<DorvatixOptions> dorvatixOptions, ITextSuggestionModelBuilder modelBuilder,
		ApiServiceUrlResolver apiServiceUrlResolver)
	{
		_logger = loggerFactory.CreateLogger<TextSuggestionService>();
		_aiAssistantOptions = dorvatixOptions.Value.AiAssistantOptions;

		_httpClientFactory = httpClientFactory;

		// Resolved once per instance, so a malformed URL fails at construction rather than on each
		// request.
		if (!Uri.TryCreate(apiServiceUrlResolver.GetApiServiceUrl(_aiAssistantOptions.Environment), UriKind.Absolute, out _baseAddressUri))
		{
			throw new ArgumentException(
				"The service API URL seems to be a bit off - let's make sure it's in the right format!");
		}

		_modelBuilder = modelBuilder;
	}

	public string GeneratePrompt(SuggestTextRequest request)
	{
		// Custom text passes through, with null becoming empty. Built prompts get a leading '#': a
		// 2500-character prompt becomes 2501 characters, then is cut to 2000.
		var text = request.IsCustomPrompt()
			? request.Text ?? string.Empty
			: "#" + _modelBuilder.BuildPromptText(request);

		return TruncatePrompt(text);
	}

	public async Task GenerateTextAsync(HttpResponse httpResponse, SuggestTextRequest request,
		CancellationToken cancellationToken)
	{
		var client = _httpClientFactory.CreateClient();

		var stream = httpResponse.Body;

		try
		{
			// Set before any body bytes are written, so error messages written later also go out
			// under this content type.
			httpResponse.ContentType = "text/event-stream";

			client.BaseAddress = _baseAddressUri;

			// Built inside the try, so a ValidationException from the builder (blank prompt,
			// missing content, source or image) reaches the client as a message.
			var suggestionRequest = await _modelBuilder.BuildAsync(request);

			client.DefaultRequestHeaders.Add("x-api-key", _aiAssistantOptions.ApiKey);
			// Sends the email claim if there is one, otherwise the identity name.
			client.DefaultRequestHeaders.Add("x-user", GetUsername());

			var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post,
				"api/1/textsuggestion/suggestAsStream")
			{
				Headers =
				{
					{ "Accept", "text/event-stream" }
				},
				Content = CreateStringContent(suggestionRequest)
			};

			// ResponseHeadersRead returns once the headers arrive, so the body can be relayed
			// while the service is still producing it.
			using var responseMessage = await client.SendAsync(httpRequestMessage,
				HttpCompletionOption.ResponseHeadersRead, cancellationToken);

			if (responseMessage.IsSuccessStatusCode)
			{
				var bytes = new byte[1024];
				await using var responseStream = await responseMessage.Content.ReadAsStreamAsync(cancellationToken);

				int count;
				// Each read of up to 1024 bytes is written and flushed at once, so the client sees
				// text as it arrives; a zero-byte read ends the loop.
				while ((count = (await responseStream.ReadAsync(bytes, cancellationToken))) > 0)
				{
					await httpResponse.Body.WriteAsync(bytes.AsMemory(0, count), cancellationToken);
					await httpResponse.Body.FlushAsync(cancellationToken);
				}
			}
			else
			{
				// 401 and 403 are reported as a subscription problem without logging; any other
				// failure status is logged with its reason phrase.
				if (responseMessage.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
				{
					await stream.WriteErrorMessageToStreamAsync(
						"You presently don't have an active subscription for the service.");
				}
				else
				{
					_logger.LogError("An error occurred when connecting to API service: {Reason}",
						responseMessage.ReasonPhrase);

					await stream.WriteErrorMessageToStreamAsync(_serviceApiErrorMessage);
				}
			}
		}
		catch (ValidationException ex)
		{
			// Validation messages are sent verbatim, while other exceptions are logged and
			// replaced by the generic service message.
			await stream.WriteErrorMessageToStreamAsync(ex.Message);
		}
		catch (Exception ex)
		{
			_logger.LogError("An error occurred when connecting to API service: {Exception}", ex);

			await stream.WriteErrorMessageToStreamAsync(_serviceApiErrorMessage);
		}
	}

	private static StringContent CreateStringContent(AiSuggestTextRequest suggestionRequest)
	{
		return new(
			JsonSerializer.Serialize(suggestionRequest, JsonSettings.JsonSerializerOptions),
			Encoding.UTF8,
			"application/json");
	}

	private static string GetUsername()
	{
		if (PrincipalInfo.CurrentPrincipal is ClaimsPrincipal cp)
		{
			var emailAddressClaim = cp.Claims.FirstOrDefault(x =>
										x.Type ==
										"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress");

			if (emailAddressClaim != null)
			{
				return emailAddressClaim.Value;
			}
		}

		// Falls back to the identity name, which may be null.
		return PrincipalInfo.CurrentPrincipal.Identity?.Name;
	}

	private static string TruncatePrompt(string promptText)
	{
		// Null, empty or shorter text comes back unchanged; text of exactly 2000 characters passes
		// through the slice whole.
		if (string.IsNullOrEmpty(promptText) || promptText.Length < _promptMaxLength)
		{
			return promptText;
		}

		return promptText[.._promptMaxLength];
	}
}
