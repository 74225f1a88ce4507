/*
 * Settings an assistant attribute exposes on a property: prompt type, tone, format, length,
 * maximum length, text, source property names with their And or Or combination, and language.
 */
using System.Text.Json;
using EPiServer;
using EPiServer.Core;
using SixLabors.ImageSharp;

namespace Dorvatix.CMS.AiAssistant;

public interface IAiAssistantAttribute
{
    Type Prompt { get; set; }
    string Tone { get; set; }
    string Format { get; set; }
    string Length { get; set; }
    int MaxLength { get; set; }
    string Text { get; set; }
    string[] SourcePropertyNames { get; set; }
    PropertyCombinationType SourcePropertyCombinationType { get; set; }
    string Language { get; set; }
}
