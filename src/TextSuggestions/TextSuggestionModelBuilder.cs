/*
 * Turns a suggest-text request into a request for an AI service. It picks the registered prompt
 * whose instruction matches the request, builds a prompt model, and either passes custom prompt
 * text through or lets the prompt render its own text. For vision prompts it also loads the source
 * property's image as a base64 data URI. BuildAsync rewrites SourcePropertyName on the caller's
 * request object before doing anything else; BuildPromptText skips that step.
 */
using System.ComponentModel.DataAnnotations;

using Dorvatix.CMS.AiAssistant.PropertyLoaders;
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public class TextSuggestionModelBuilder : ITextSuggestionModelBuilder
{
	private readonly IPropertyImageLoader _propertyImageLoader;
	private readonly IEnumerable<IAiPrompt> _prompts;
	private readonly IPromptModelBuilder _promptModelBuilder;

	public TextSuggestionModelBuilder(IPropertyImageLoader propertyImageLoader,
		IEnumerable<IAiPrompt> prompts,
		IPromptModelBuilder promptModelBuilder)
	{
		_propertyImageLoader = propertyImageLoader;
		_prompts = prompts;
		_promptModelBuilder = promptModelBuilder;
	}

	public async Task<AiSuggestTextRequest> BuildAsync(SuggestTextRequest request)
	{
		// The first registered prompt with a matching instruction wins, and a request with no
		// match throws NotSupportedException.
		var prompt = _prompts.FirstOrDefault(x => x.Instruction == request.Instruction)
			?? throw new NotSupportedException("The instruction is not supported.");

		// Runs before the model is built and before any image is loaded, so the image lookup uses
		// the prefixed source name.
		ProcessSourcePropertyName(request);

		var promptData = _promptModelBuilder.BuildPromptModel(request);

		// Only text prompts require non-empty text; a vision prompt may go ahead with blank text.
		if (prompt.AiServiceType == AiServiceType.Text && string.IsNullOrEmpty(promptData.Text))
		{
			throw new ValidationException("Please ensure the prompt is not left blank.");
		}

		var promptText = promptData.IsCustomPrompt ? promptData.Text : prompt.BuildPromptText(promptData);

		AiSuggestTextRequest suggestionRequest = new()
		{
			AiServiceType = prompt.AiServiceType,
			RequestId = Guid.NewGuid().ToString(),
			Text = promptText,
			Image = prompt.AiServiceType == AiServiceType.Vision
					? await GetImageAsStringAsync(request)
					: null
		};

		return suggestionRequest;
	}

	public string BuildPromptText(SuggestTextRequest request)
	{
		var prompt = _prompts.FirstOrDefault(x => x.Instruction == request.Instruction)
			?? throw new NotSupportedException("The instruction is not supported.");

		var promptData = _promptModelBuilder.BuildPromptModel(request);

		return prompt.BuildPromptText(promptData);
	}

	protected virtual void ProcessSourcePropertyName(SuggestTextRequest request)
	{
		if (string.IsNullOrEmpty(request.PropertyName) || !request.PropertyName.Contains('.')
			|| string.IsNullOrEmpty(request.SourcePropertyName))
		{
			return;
		}

		// For example, PropertyName "Blocks.Hero.Title" and SourcePropertyName "Image" give
		// "Blocks.Hero.Image", placing the source beside the target property.
		var index = request.PropertyName.LastIndexOf('.');
		var subPath = request.PropertyName.Substring(0, index + 1);

		request.SourcePropertyName = subPath + request.SourcePropertyName;
	}

	protected virtual async Task<string> GetImageAsStringAsync(SuggestTextRequest request)
	{
		if (string.IsNullOrEmpty(request.ContentId))
		{
			throw new ValidationException("The content has not been selected.");
		}

		if (string.IsNullOrEmpty(request.SourcePropertyName))
		{
			throw new ValidationException("The source property hasn't been specified.");
		}

		var image = await _propertyImageLoader.GetImageAsBase64Async(request.ContentId, request.SourcePropertyName,
					request.SourcePropertyLanguage, request.AdditionalData);

		if (string.IsNullOrEmpty(image))
		{
			throw new ValidationException("The image appears unreadable or blank.");
		}

		// Adds a JPEG data URI prefix to the base64 payload returned by the loader.
		return "data:image/jpeg;base64," + image;
	}
}
