/*
 * Turns a SuggestTextRequest into a PromptModel. A custom prompt passes its raw text straight
 * through. Any other request is processed in place: ReplacePlaceholders sets request.ProcessedText
 * from the typed text with tokens resolved, and PopulateContent fills ProcessedText from a content
 * property only when that step produced nothing. Tone, format and length names are then mapped to
 * the descriptions of matching injected options, and the language gets a default.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Lengths;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Dorvatix.CMS.AiAssistant.Tokens;
using Dorvatix.CMS.AiAssistant.Tones;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class PromptModelBuilder : IPromptModelBuilder
{
    private readonly IEnumerable<ITokenParser> _tokenParsers;
    private readonly IPropertyTextLoader _propertyTextLoader;
    private readonly IEnumerable<IAiTone> _tones;
    private readonly IEnumerable<IAiFormat> _formats;
    private readonly IEnumerable<IAiLength> _lengths;

    public PromptModelBuilder(IEnumerable<ITokenParser> tokenParsers,
                              IPropertyTextLoader propertyTextLoader,
                              IEnumerable<IAiTone> tones,
                              IEnumerable<IAiFormat> formats,
                              IEnumerable<IAiLength> lengths)
    {
        _tokenParsers = tokenParsers;
        _propertyTextLoader = propertyTextLoader;
        _tones = tones;
        _formats = formats;
        _lengths = lengths;
    }

    /// <summary>
    /// Custom prompts skip token replacement and property loading entirely, and a null Text becomes
    /// an empty string. Otherwise the two steps must run in this order, because PopulateContent
    /// only acts when ReplacePlaceholders left ProcessedText empty. Typed text therefore always
    /// wins over the stored property value.
    /// </summary>
    public virtual PromptModel BuildPromptModel(SuggestTextRequest request)
    {
        if (request.IsCustomPrompt())
        {
            return new PromptModel
            {
                Text = request.Text ?? string.Empty,
                Language = GetLanguage(request),
                Tone = GetTone(request),
                Format = GetFormat(request),
                Length = GetLength(request),
                IsCustomPrompt = true
            };
        }

        ReplacePlaceholders(request);
        PopulateContent(request);

        return new PromptModel
        {
            Text = request.ProcessedText!,
            Language = GetLanguage(request),
            Tone = GetTone(request),
            Format = GetFormat(request),
            Length = GetLength(request)
        };
    }

    protected virtual void ReplacePlaceholders(SuggestTextRequest request)
    {
        // Without text there is nothing to resolve, so ProcessedText stays unset.
        if (string.IsNullOrEmpty(request.Text))
        {
            return;
        }

        // Without a content ID no tokens can be resolved, so the text is used as it stands.
        if (string.IsNullOrEmpty(request.ContentId))
        {
            // HTML tags are still stripped and whitespace trimmed, so the result matches what the
            // token path would produce for text without tokens.
            request.ProcessedText = (request.IsHtml ? request.Text.RemoveHtmlTags() : request.Text).Trim();
            return;
        }

        string processedText = request.Text;

        if (request.IsHtml)
        {
            processedText = processedText.RemoveHtmlTags();
        }

        // Parsers run in ascending Order, and each one parses the text as left by the earlier
        // ones, so a later parser can resolve tokens that an earlier replacement introduced. Parse
        // is called once per parser on the text as it stood before that parser's replacements.
        foreach (ITokenParser parser in _tokenParsers.OrderBy(x => x.Order))
        {
            foreach ((string tokenText, string actualText) in parser.Parse(processedText,
                                                                            request.ContentId,
                                                                            request.Language,
                                                                            request.AdditionalData))
            {
                // string.Replace swaps every occurrence of the token. For example, the pair
                // ("[name]", "Bikes") turns "About [name], [name]" into "About Bikes, Bikes".
                processedText = processedText.Replace(tokenText, actualText);
            }
        }

        request.ProcessedText = processedText.Trim();
    }

    /// <summary>
    /// Fallback source of prompt text: loads the named source property of the content item. It
    /// needs both a content ID and a property name and is skipped if any text was already produced.
    /// </summary>
    protected virtual void PopulateContent(SuggestTextRequest request)
    {
        if (!string.IsNullOrEmpty(request.ProcessedText))
        {
            return;
        }

        if (string.IsNullOrEmpty(request.ContentId) || string.IsNullOrEmpty(request.SourcePropertyName))
        {
            return;
        }

        // A null property value becomes an empty string before trimming.
        request.ProcessedText =
            (
                _propertyTextLoader.GetPropertyAsString(request.ContentId,
                                                        request.SourcePropertyName,
                                                        request.SourcePropertyLanguage,
                                                        request.AdditionalData) ?? string.Empty
            ).Trim();
    }

    protected virtual string GetLanguage(SuggestTextRequest request)
    {
        // Passes "English (United States)" as the default argument to the GetLanguage extension.
        return request.Language.GetLanguage("English (United States)");
    }

    protected virtual string? GetTone(SuggestTextRequest request)
    {
        // Names are compared with ordinal, case-sensitive equality, and the first match wins if
        // several options share a name. A null request Tone matches only an option whose Name is
        // null.
        IAiTone? selectedTone = _tones.FirstOrDefault(x => x.Name == request.Tone);

        // If no selectedTone, we assume the request Tone is an actual property value
        return selectedTone?.GetDescription() ?? request.Tone;
    }

    protected virtual string? GetFormat(SuggestTextRequest request)
    {
        // Matches the format name the same way GetTone matches tones.
        IAiFormat? selectedFormat = _formats.FirstOrDefault(x => x.Name == request.Format);

        // If no selectedFormat, we assume the request Format is an actual property value
        return selectedFormat?.GetDescription() ?? request.Format;
    }

    protected virtual string? GetLength(SuggestTextRequest request)
    {
        // Matches the length name the same way GetTone matches tones.
        IAiLength? selectedLength = _lengths.FirstOrDefault(x => x.Name == request.Length);

        // If no selectedLength, we assume the request Length is an actual property value
        return selectedLength?.GetDescription() ?? request.Length;
    }
}
