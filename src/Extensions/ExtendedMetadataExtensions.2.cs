/*
 * Copies the settings of a property's AiAssistantAttribute into the editor configuration and
 * reports whether such an attribute was found.
 */
using Dorvatix.CMS.AiAssistant.Prompts;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;

namespace Dorvatix.CMS.AiAssistant.Extensions;

internal static class ExtendedMetadataExtensions
{
    internal static bool ModifyMetadata(this ExtendedMetadata extendedMetadata,
        params Attribute[] aiAssistantAttributes)
    {
        if (aiAssistantAttributes.OfType<AiAssistantAttribute>().FirstOrDefault()
            is not { } aiAssistantAttribute)
        {
            return false;
        }

        // Stored under the aiAssistant key as an anonymous object; instruction is null when no
        // registered prompt matches.
        extendedMetadata.EditorConfiguration["aiAssistant"] = new
        {
            instruction = GetInstruction(aiAssistantAttribute),
            text = aiAssistantAttribute.Text,
            propertyName = aiAssistantAttribute.SourcePropertyName,
            tone = aiAssistantAttribute.Tone,
            format = aiAssistantAttribute.Format,
            length = aiAssistantAttribute.Length,
            maxLength = aiAssistantAttribute.MaxLength
        };

        return true;
    }

    private static string? GetInstruction(AiAssistantAttribute aiAssistantAttribute)
    {
        // Compares the exact runtime type of each registered prompt, so a subclass of the
        // attribute's Prompt type, or a prompt that was never registered, gives null.
        return ServiceLocator.Current.GetAllInstances<IAiPrompt>()
            .FirstOrDefault(pg => pg.GetType() == aiAssistantAttribute.Prompt)?.Instruction;
    }
}
