/*
 * String constants for JSON Schema keywords, type names and the uuid format, used to write chat
 * tool parameter schemas.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal static class ChatToolJsonSchemaConstants
{
    public static class Formats
    {
        public const string Uuid = "uuid";
    }

    public static class Keywords
    {
        public const string Type = "type";
        /// <summary>
        /// In JSON Schema, a value of false here rejects any property not listed under properties.
        /// </summary>
        public const string AdditionalProperties = "additionalProperties";
        public const string Properties = "properties";
        public const string Required = "required";
        public const string Items = "items";
        public const string Enum = "enum";
        public const string Description = "description";
        /// <summary>
        /// In JSON Schema, minimum and maximum are inclusive bounds.
        /// </summary>
        public const string Minimum = "minimum";
        public const string Maximum = "maximum";
        public const string Format = "format";
    }

    public static class Types
    {
        public const string Object = "object";
        public const string String = "string";
        /// <summary>
        /// A schema can list null with another type in a type array, which lets a value be absent.
        /// </summary>
        public const string Null = "null";
        public const string Array = "array";
        public const string Boolean = "boolean";
        /// <summary>
        /// JSON Schema integer accepts only whole numbers, while number also accepts fractions.
        /// </summary>
        public const string Integer = "integer";
        public const string Number = "number";
    }
}
