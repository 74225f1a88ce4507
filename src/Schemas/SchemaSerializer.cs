/*
 * Turns JSON-LD text into a small tree of schema objects. The root is parsed with
 * System.Text.Json, and ParseCreativeWork picks a concrete class, copies out the @type names and
 * dateModified values, and recurses into mainEntity and hasPart. For each nested node, ParseThing
 * chooses the class from that node's @type. Values that cannot be read are dropped rather than
 * raising errors, so loose input gives a partial tree. The built objects hold only strings,
 * numbers and dates copied out of the elements, which lets the JsonDocument be disposed as soon as
 * the root call returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.Schemas
{
    public static class SchemaSerializer
    {
        /// <summary>
        /// Comments and trailing commas are accepted, but malformed JSON still throws JsonException
        /// from Parse. Returns null when the root is not a JSON object. Throws
        /// NotSupportedException for any T other than WebPage, Article or CreativeWork.
        /// </summary>
        public static T DeserializeObject<T>(string value) where T : class
        {
            // Disposed when the method returns; the result keeps no JsonElement, only values
            // copied out of it, so nothing refers back to the disposed document.
            using var document = JsonDocument.Parse(
                value,
                new JsonDocumentOptions
                {
                    AllowTrailingCommas = true,
                    CommentHandling = JsonCommentHandling.Skip
                });

            return Deserialize(typeof(T), document.RootElement) as T;
        }

        /// <summary>
        /// Returns false for blank input, malformed JSON, an unsupported T, or a root that is not
        /// an object; exception types other than the two caught here still reach the caller.
        /// </summary>
        public static bool TryDeserializeObject<T>(string value, [NotNullWhen(true)] out T result) where T : class
        {
            result = null;

            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            try
            {
                result = DeserializeObject<T>(value);
                // A non-object root makes DeserializeObject return null, which counts as failure
                // here.
                return result != null;
            }
            catch (JsonException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }

        private static object Deserialize(Type targetType, JsonElement element)
        {
            if (element.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            if (targetType == typeof(WebPage))
            {
                return ParseCreativeWork(element, WorkType.WebPage);
            }

            if (targetType == typeof(Article))
            {
                return ParseCreativeWork(element, WorkType.Article);
            }

            if (targetType == typeof(CreativeWork))
            {
                var requestedType = GetWorkType(element);
                // A root with no recognised @type still becomes a plain CreativeWork rather than
                // null.
                return ParseCreativeWork(element, requestedType == WorkType.Unknown ? WorkType.CreativeWork : requestedType);
            }

            throw new NotSupportedException($"Schema type '{targetType.FullName}' is not supported by this subset.");
        }

        /// <summary>
        /// Builds the object for requestedType and fills its four properties. Nodes under
        /// mainEntity and hasPart are parsed recursively, so the depth of the result follows the
        /// depth of the JSON.
        /// </summary>
        private static CreativeWork ParseCreativeWork(JsonElement element, WorkType requestedType)
        {
            var workType = requestedType switch
            {
                WorkType.WebPage => new WebPage(),
                WorkType.Article => new Article(),
                WorkType.BlogPosting => new BlogPosting(),
                WorkType.NewsArticle => new NewsArticle(),
                _ => new CreativeWork()
            };

            workType.JsonLdTypes = ParseJsonLdTypes(element);
            workType.DateModified = ParseDateModified(element);
            workType.MainEntity = ParseThings(element, "mainEntity");
            workType.HasPart = ParseCreativeWorks(element, "hasPart");

            return workType;
        }

        private static IReadOnlyList<string> ParseJsonLdTypes(JsonElement element)
        {
            if (!element.TryGetProperty("@type", out var typeElement))
            {
                return Array.Empty<string>();
            }

            if (typeElement.ValueKind == JsonValueKind.String)
            {
                var type = typeElement.GetString();
                return string.IsNullOrWhiteSpace(type) ? Array.Empty<string>() : new[] { type };
            }

            if (typeElement.ValueKind != JsonValueKind.Array)
            {
                return Array.Empty<string>();
            }

            return typeElement
                .EnumerateArray()
                .Where(item => item.ValueKind == JsonValueKind.String)
                .Select(item => item.GetString())
                .Where(type => !string.IsNullOrWhiteSpace(type))
                .Select(type => type)
                .ToArray();
        }

        private static IThing ParseThing(JsonElement element)
        {
            if (element.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            var workType = GetWorkType(element);
            if (workType != WorkType.Unknown)
            {
                return ParseCreativeWork(element, workType);
            }

            if (HasCreativeWorkProperties(element))
            {
                return ParseCreativeWork(element, WorkType.CreativeWork);
            }

            return new Thing();
        }

        /// <summary>
        /// Accepts a single object or an array of them; the list is empty when the property is
        /// missing or holds no objects.
        /// </summary>
        private static OneOrMany<IThing> ParseThings(JsonElement element, string propertyName)
        {
            var things = new List<IThing>();

            foreach (var item in GetPropertyValues(element, propertyName))
            {
                var thing = ParseThing(item);
                if (thing != null)
                {
                    things.Add(thing);
                }
            }

            return new OneOrMany<IThing>(things);
        }

        /// <summary>
        /// Only nodes that parse to an ICreativeWork are kept. An empty Thing from ParseThing is
        /// skipped, so a hasPart entry without a known type or creative-work properties disappears.
        /// </summary>
        private static OneOrMany<ICreativeWork> ParseCreativeWorks(JsonElement element, string propertyName)
        {
            var creativeWorks = new List<ICreativeWork>();

            foreach (var item in GetPropertyValues(element, propertyName))
            {
                if (ParseThing(item) is ICreativeWork creativeWork)
                {
                    creativeWorks.Add(creativeWork);
                }
            }

            return new OneOrMany<ICreativeWork>(creativeWorks);
        }

        /// <summary>
        /// Flattens every dateModified entry into one list, which Values then splits into int,
        /// DateTime and DateTimeOffset groups. Unreadable entries are left out, so the result can
        /// hold no values at all.
        /// </summary>
        private static Values<int?, DateTime?, DateTimeOffset?> ParseDateModified(JsonElement element)
        {
            var values = new List<object>();

            foreach (var item in GetPropertyValues(element, "dateModified"))
            {
                AddDateValues(item, values);
            }

            return new Values<int?, DateTime?, DateTimeOffset?>(values.ToArray());
        }

        private static void AddDateValues(JsonElement element, ICollection<object> values)
        {
            if (element.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in element.EnumerateArray())
                {
                    AddDateValues(item, values);
                }

                return;
            }

            if (element.ValueKind == JsonValueKind.Object)
            {
                if (element.TryGetProperty("@value", out var valueElement))
                {
                    AddDateValues(valueElement, values);
                }

                return;
            }

            // Numbers that fit in Int32 go to the int alternative; fractional or larger numbers
            // fail TryGetInt32 and are dropped.
            if (element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out var year))
            {
                values.Add(year);
                return;
            }

            if (element.ValueKind != JsonValueKind.String)
            {
                return;
            }

            var text = element.GetString();
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // A numeric string is taken as an int before any date parsing is tried, so the text
            // "7" becomes the int 7, not a date.
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedYear))
            {
                values.Add(parsedYear);
                return;
            }

            // Only text that carries a zone, meaning a trailing Z or a sign after the T, becomes a
            // DateTimeOffset, so the written offset is kept.
            if (HasExplicitTimeOffset(text) && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dateTimeOffset))
            {
                values.Add(dateTimeOffset);
                return;
            }

            // Text without an offset, such as a date alone or a local time, falls back to
            // DateTime. Text that neither parser accepts is silently dropped.
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dateTime))
            {
                values.Add(dateTime);
            }
        }

        /// <summary>
        /// Yields each item of an array value, or otherwise the value itself, including a JSON
        /// null. Nested arrays are yielded whole, not flattened, and a missing property yields
        /// nothing.
        /// </summary>
        private static IEnumerable<JsonElement> GetPropertyValues(JsonElement element, string propertyName)
        {
            if (!element.TryGetProperty(propertyName, out var propertyElement))
            {
                yield break;
            }

            if (propertyElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in propertyElement.EnumerateArray())
                {
                    yield return item;
                }

                yield break;
            }

            yield return propertyElement;
        }

        private static WorkType GetWorkType(JsonElement element)
        {
            if (!element.TryGetProperty("@type", out var typeElement))
            {
                return WorkType.Unknown;
            }

            var types = typeElement.ValueKind switch
            {
                JsonValueKind.Array => typeElement.EnumerateArray().Where(item => item.ValueKind == JsonValueKind.String).Select(item => item.GetString()),
                JsonValueKind.String => new[] { typeElement.GetString() },
                _ => Array.Empty<string>()
            };

            foreach (var type in types)
            {
                if (type == null)
                {
                    continue;
                }

                // Several page subtypes are folded into WebPage, since none of them has its own
                // class here.
                if (type.Equals(nameof(WebPage), StringComparison.OrdinalIgnoreCase)
                    || type.Equals("CollectionPage", StringComparison.OrdinalIgnoreCase)
                    || type.Equals("SearchResultsPage", StringComparison.OrdinalIgnoreCase)
                    || type.Equals("AboutPage", StringComparison.OrdinalIgnoreCase)
                    || type.Equals("ContactPage", StringComparison.OrdinalIgnoreCase))
                {
                    return WorkType.WebPage;
                }

                if (type.Equals(nameof(BlogPosting), StringComparison.OrdinalIgnoreCase))
                {
                    return WorkType.BlogPosting;
                }

                if (type.Equals(nameof(NewsArticle), StringComparison.OrdinalIgnoreCase))
                {
                    return WorkType.NewsArticle;
                }

                // TechArticle and Report are folded into Article.
                if (type.Equals(nameof(Article), StringComparison.OrdinalIgnoreCase)
                    || type.Equals("TechArticle", StringComparison.OrdinalIgnoreCase)
                    || type.Equals("Report", StringComparison.OrdinalIgnoreCase))
                {
                    return WorkType.Article;
                }

                if (type.Equals(nameof(CreativeWork), StringComparison.OrdinalIgnoreCase))
                {
                    return WorkType.CreativeWork;
                }
            }

            return WorkType.Unknown;
        }

        /// <summary>
        /// Checks presence only, so a property set to null or to an empty array still counts.
        /// </summary>
        private static bool HasCreativeWorkProperties(JsonElement element)
        {
            return element.TryGetProperty("dateModified", out _)
                || element.TryGetProperty("mainEntity", out _)
                || element.TryGetProperty("hasPart", out _);
        }

        /// <summary>
        /// A trailing Z counts in either case. Otherwise a plus or minus must appear after the
        /// first T, so the dashes of the date part, which come before it, are not taken as an
        /// offset. Text with no T is treated as having no offset.
        /// </summary>
        private static bool HasExplicitTimeOffset(string value)
        {
            if (value.EndsWith("Z", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            var timeSeparatorIndex = value.IndexOf('T');
            return timeSeparatorIndex >= 0
                && (value.IndexOf('+', timeSeparatorIndex) >= 0 || value.IndexOf('-', timeSeparatorIndex) >= 0);
        }

        private enum WorkType
        {
            Unknown,
            CreativeWork,
            WebPage,
            Article,
            BlogPosting,
            NewsArticle
        }
    }
}
