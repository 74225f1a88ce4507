// Stand-in for the AI model behind the maker's AI service and OpenAI: a model can't be rebuilt
// here, so the answer is plain text made from the prompt received. It reads the prompt's sections
// ("[Name]" headers, as the add-on renders them) and answers with the source text's leading
// sentences; where the instructions ask for FAQ JSON, it answers with FAQ JSON built from those
// sentences, so the add-on's parsers have their shape.
using System.Text.Json;
using System.Text.RegularExpressions;


public static partial class StandInText
{
    /// <summary>The answer for instructions and the content they work on (either may be empty).</summary>
    public static string Answer(string? instructions, string? content)
    {
        instructions ??= string.Empty;
        var source = StripSectionHeaders(string.IsNullOrWhiteSpace(content) ? instructions : content);
        var sentences = Sentences(source);

        if (instructions.Contains("\"question\"", StringComparison.Ordinal))
        {
            var withIds = instructions.Contains("\"id\"", StringComparison.Ordinal);
            var faqs = sentences.Take(3).Select(sentence => Faq(sentence, withIds)).ToList();
            // "{ "question": ... }" alone (not in an array) asks for one object.
            return instructions.Contains("[\n", StringComparison.Ordinal) || instructions.Contains("[\r\n", StringComparison.Ordinal)
                ? JsonSerializer.Serialize(faqs)
                : JsonSerializer.Serialize(faqs.FirstOrDefault() ?? Faq(source, withIds));
        }

        var text = string.Join(" ", sentences.Take(3));
        return string.IsNullOrWhiteSpace(text) ? source.Trim() : text;
    }

    /// <summary>The answer cut into word-sized chunks, for streamed replies.</summary>
    public static IEnumerable<string> Chunks(string answer) =>
        WordRegex().Matches(answer).Select(match => match.Value);

    public static int CountTokens(string? text) =>
        string.IsNullOrEmpty(text) ? 0 : WordRegex().Matches(text).Count;

    private static Dictionary<string, object> Faq(string sentence, bool withId)
    {
        var words = sentence.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var faq = new Dictionary<string, object>();
        if (withId)
        {
            faq["id"] = Guid.NewGuid();
        }
        faq["question"] = "What does the content say about " + string.Join(" ", words.Take(6)).TrimEnd('.', '!', '?', ',') + "?";
        faq["answer"] = sentence;
        return faq;
    }

    private static string StripSectionHeaders(string text) =>
        SectionHeaderRegex().Replace(text.TrimStart('#'), " ");

    private static List<string> Sentences(string text) =>
        SentenceRegex().Matches(WhitespaceRegex().Replace(text, " "))
            .Select(match => match.Value.Trim())
            .Where(sentence => sentence.Length > 0)
            .ToList();

    [GeneratedRegex(@"^\s*\[[^\]\r\n]+\]\s*$", RegexOptions.Multiline)]
    private static partial Regex SectionHeaderRegex();

    [GeneratedRegex(@"[^.!?]+[.!?]*")]
    private static partial Regex SentenceRegex();

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();

    [GeneratedRegex(@"\S+\s*")]
    private static partial Regex WordRegex();
}
