/*
 * Finds tokens in text for a content item and language and yields each token with its replacement;
 * each parser also carries an Order number.
 */
using System.Collections.Generic;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Tokens;

public interface ITokenParser
{
    IEnumerable<(string Token, string ReplaceWith)> Parse(
        string text,
        ContentReference contentReference,
        string language,
        Dictionary<string, object> additionalData);

    int Order { get; }
}
