/*
 * Converts ScoreHistory to and from JSON shaped as an object of objects: outer keys are ScoreType
 * names, inner keys are dates in yyyyMMdd form and values are integer scores. Read walks the
 * tokens by hand and Write emits the same shape, so the time of day on a date is dropped on write
 * and comes back as midnight on read.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.Json
{
    public class ScoreHistoryConverter : JsonConverter<ScoreHistory>
    {
        private const string Format = "yyyyMMdd";

        /// <summary>
        /// Outer keys go through Enum.TryParse, which is case-sensitive here and also accepts
        /// numeric strings; a repeated outer or date key overwrites the earlier value.
        /// </summary>
        public override ScoreHistory Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var result = new ScoreHistory();

            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                    return result;

                var typeKey = reader.GetString();
                if (!Enum.TryParse(typeKey, out ScoreType scoreType))
                    throw new JsonException($"Invalid ScoreType: {typeKey}");

                // The next token is assumed to start the inner object and is not checked.
                reader.Read(); // Move to inner object

                var innerDict = new Dictionary<DateTime, int>();

                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndObject)
                        break;

                    var dateKey = reader.GetString();
                    // Parsed dates have midnight time and Kind Unspecified; a key in any other
                    // shape throws.
                    if (!DateTime.TryParseExact(dateKey, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
                        throw new JsonException($"Invalid date key: {dateKey}");

                    reader.Read(); // Move to value
                    var score = reader.GetInt32();

                    innerDict[parsedDate] = score;
                }

                result[scoreType] = innerDict;
            }

            // Reached only if the reader runs out before the closing brace.
            return result;
        }

        public override void Write(Utf8JsonWriter writer, ScoreHistory value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            foreach (var outer in value)
            {
                // Enum names come from ToString, which Read's Enum.TryParse accepts back.
                writer.WritePropertyName(outer.Key.ToString());
                writer.WriteStartObject();

                foreach (var inner in outer.Value)
                {
                    var dateKey = inner.Key.ToString(Format, CultureInfo.InvariantCulture);
                    writer.WriteNumber(dateKey, inner.Value);
                }

                writer.WriteEndObject();
            }

            writer.WriteEndObject();
        }
    }
}
