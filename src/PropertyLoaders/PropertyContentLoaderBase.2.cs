/*
 * Resolves content items and their properties from string identifiers and property paths for
 * derived loaders. GetContent parses the identifier, loads the common draft for the requested
 * language branch and then that draft version, returning null at any failed step. GetPropertyData
 * walks dotted paths through block properties, matching each segment by name or translated display
 * name, ignoring case.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.PropertyLoaders;

public class PropertyContentLoaderBase
{
	protected readonly IContentLoader ContentLoader;
	protected readonly IContentVersionRepository ContentVersionRepository;

	public PropertyContentLoaderBase(IContentLoader contentLoader,
		IContentVersionRepository contentVersionRepository)
	{
		ContentLoader = contentLoader;
		ContentVersionRepository = contentVersionRepository;
	}

	protected virtual IContent GetContent(string contentId, LanguageSelector languageSelector, Dictionary<string, object> additionalData)
	{
		if (string.IsNullOrEmpty(contentId))
		{
			return null;
		}

		// Only the text before the first underscore is parsed, so for "42_7" only "42" is used.
		var success = ContentReference.TryParse(contentId.Split('_')[0], out var contentLink);

		if (!success)
		{
			return null;
		}

		// The draft's own ContentLink is loaded next, so the result is that draft version.
		var contentVersion = ContentVersionRepository.LoadCommonDraft(contentLink, languageSelector.LanguageBranch);

		if (contentVersion == null)
		{
			return null;
		}

		if (!ContentLoader.TryGet<IContent>(contentVersion.ContentLink, languageSelector, out var content))
		{
			return null;
		}

		return content;
	}

	protected virtual PropertyData GetPropertyData(IContentData contentData, string propertyName)
	{
		var index = propertyName.IndexOf('.');

		// Requiring index > 0 skips a leading dot. For "Teaser.Heading", "Teaser" is looked up
		// and, if it holds a block value, "Heading" is resolved inside it, one segment per
		// recursion.
		if (index > 0)
		{
			var basePropertyName = propertyName[..index];

			var propertyData = GetPropertyDataByName(contentData, basePropertyName);

			if (propertyData != null && propertyData.IsPropertyData && propertyData.Type == PropertyDataType.Block)
			{
				var subPath = propertyName[(index + 1)..];
				var subContentData = propertyData.Value as IContentData;

				if (subContentData is not null)
				{
					return GetPropertyData(subContentData, subPath);
				}
			}
		}

		// Reached for plain names, or when the first segment is missing, is not a block or has no
		// block value; the whole string is then matched as one name.
		return GetPropertyDataByName(contentData, propertyName);
	}

	protected virtual PropertyData GetPropertyDataByName(IContentData contentData, string propertyName)
	{
		var propertyData = contentData.Property
				.Where(propertyData => propertyData.IsPropertyData)
				.FirstOrDefault(propertyData => string.Equals(propertyName, propertyData.Name, StringComparison.OrdinalIgnoreCase) ||
											string.Equals(propertyName, propertyData.TranslateDisplayName(),
												StringComparison.OrdinalIgnoreCase));

		return propertyData;
	}

	protected virtual string GetMetaDataProperty(IContent content, string propertyName)
	{
		// Only Name is supported; any other name returns null.
		if (propertyName == nameof(content.Name))
		{
			return content.Name;
		}

		return null;
	}
}
