/*
 * Attaches an AI assistant configuration to a property's editor metadata. ModifyMetadata takes the
 * first AiAssistantAttribute, stops unless the add-on is enabled in the host, and looks for the
 * registered IAiPrompt whose type is the attribute's Prompt. If one is found, the property gets
 * the configuration directly. If not and the model is a block, property configurations registered
 * for the containing type can redirect it to a nested property reached by a dotted path.
 * SetEditorConfiguration writes the result as one object under the "aiAssistant" key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using Dorvatix.CMS.AiAssistant.Infrastructure.Activation;
using Dorvatix.CMS.AiAssistant.PropertyConfigurations;
using Dorvatix.CMS.AiAssistant.Prompts;

namespace Dorvatix.CMS.AiAssistant.Extensions;

internal static class ExtendedMetadataExtensions
{
    internal static bool ModifyMetadata(this ExtendedMetadata extendedMetadata,
        params Attribute[] aiAssistantAttributes)
    {
        // Only the first AiAssistantAttribute counts; without one, false tells the caller nothing
        // applies.
        var aiAssistantAttribute = aiAssistantAttributes.OfType<AiAssistantAttribute>().FirstOrDefault();
        if (aiAssistantAttribute == null)
        {
            return false;
        }

        if (!AiAssistantActivation.IsEnabledInHost())
        {
            return false;
        }

        var prompts = ServiceLocator.Current.GetAllInstances<IAiPrompt>();
        // Matching uses the exact runtime type, so a subclass of the Prompt type does not match.
        var prompt = prompts.FirstOrDefault(x => x.GetType() == aiAssistantAttribute.Prompt);

        if (prompt == null)
        {
            // With no prompt, only block models fall back to registered configurations; other
            // models are left unchanged.
            if (typeof(BlockData).IsAssignableFrom(extendedMetadata.ModelType))
            {
                var containerType = extendedMetadata.ContainerType;

                // Only configurations for the containing type that set both a target path and an
                // attribute type are used.
                var propertyConfigurations =
                    PropertyConfigurationRegistry.PropertyConfigurations.Where(x =>
                        x.ModelType == containerType && x.TargetPropertyName != null && x.AttributeType != null);
                foreach (var propertyConfiguration in propertyConfigurations)
                {
                    // For example, with target "Faq.Items" the first segment must equal this
                    // property's name "Faq", and the remaining ["Items"] is then looked up below
                    // it.
                    var targetPropertyNames = propertyConfiguration.TargetPropertyName.Split('.').ToList();

                    if (extendedMetadata.PropertyName != targetPropertyNames[0])
                    {
                        continue;
                    }

                    targetPropertyNames.RemoveAt(0);
                    
                    // An empty remaining path returns this metadata itself, so a one-segment
                    // target configures the block property directly.
                    var targetExtendedMetadata = extendedMetadata.FindExtendedMetadata(targetPropertyNames);

                    if (targetExtendedMetadata == null)
                    {
                        continue;
                    }
                    
                    try
                    {
                        // A new attribute of the configured type is used for this configuration; a
                        // failed or null construction skips only this entry.
                        aiAssistantAttribute = (AiAssistantAttribute)Activator.CreateInstance(propertyConfiguration.AttributeType);

                        if (aiAssistantAttribute == null)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }

                    prompt = prompts.FirstOrDefault(x =>
                        x.GetType() == aiAssistantAttribute.Prompt);

                    if (prompt != null)
                    {
                        // Source property names come from the configuration, not the attribute,
                        // and are set before the configuration object is written.
                        aiAssistantAttribute.SourcePropertyNames = propertyConfiguration.SourcePropertyNames.ToArray();
                        // usePropertyConfiguration is true here to mark a configuration that came
                        // from the registry rather than from the property's own attribute.
                        SetEditorConfiguration(targetExtendedMetadata, aiAssistantAttribute, prompt, usePropertyConfiguration: true);
                    }
                }
            }
        }
        else
        {
            SetEditorConfiguration(extendedMetadata, aiAssistantAttribute, prompt, usePropertyConfiguration: false);
        }

        // Returns true whenever an attribute exists and the host is enabled, even if no prompt was
        // found and nothing was written.
        return true;
    }

    private static void SetEditorConfiguration(ExtendedMetadata extendedMetadata,
        AiAssistantAttribute aiAssistantAttribute, IAiPrompt prompt, bool usePropertyConfiguration)
    {
        // Assigning by key replaces any earlier value, so when several configurations target the
        // same metadata the last one wins. Source names are joined with commas, so
        // ["Title","Intro"] becomes "Title,Intro", and null stays null.
        extendedMetadata.EditorConfiguration["aiAssistant"] = new
        {
            instructionType = prompt.InstructionType,
            instruction = prompt.Instruction,
            text = aiAssistantAttribute.Text,
            sourcePropertyName = aiAssistantAttribute.SourcePropertyNames is null
                ? null
                : string.Join(",", aiAssistantAttribute.SourcePropertyNames),
            sourcePropertyCombinationType = aiAssistantAttribute.SourcePropertyCombinationType,
            tone = aiAssistantAttribute.Tone,
            format = aiAssistantAttribute.Format,
            length = aiAssistantAttribute.Length,
            maxLength = aiAssistantAttribute.MaxLength,
            language = aiAssistantAttribute.Language,
            usePropertyConfiguration = usePropertyConfiguration
        };
    }

    /// <summary>
    /// Walks child metadata by property name one segment at a time, returning null at the first
    /// missing segment and the starting metadata for an empty path.
    /// </summary>
    public static ExtendedMetadata? FindExtendedMetadata(this ExtendedMetadata metadata, IEnumerable<string> propertyPaths)
    {
        var currentMetadata = metadata;

        foreach (var propertyName in propertyPaths)
        {
            currentMetadata = currentMetadata.Properties.FirstOrDefault(p => p.PropertyName == propertyName);
            if (currentMetadata == null)
            {
                return null;
            }
        }

        return currentMetadata;
    }
}
