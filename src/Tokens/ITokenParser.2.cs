namespace Dorvatix.CMS.AiAssistant.Tokens;

public interface ITokenParser
{
    /// <summary>
    /// Parsers are expected to run in ascending Order.
    /// </summary>
    int Order { get; }

    /// <summary>
    /// Parses a string and returns all parsed tokens
    /// </summary>
    /// <param name="text">The tokenized text to parse</param>
    /// <returns>All the found tokens and their replacement text</returns>
    IEnumerable<(string token, string replacement)> Parse(string text, string contentId, string language, Dictionary<string, object> additionalData);
}
