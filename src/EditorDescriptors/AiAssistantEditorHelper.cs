/*
 * Adds an "Edit FAQs with AI" action to editor metadata when the property has an attribute
 * implementing IAiFaqsGeneratorAttribute. Attributes come from the descriptor call or, when none
 * are passed, from the property itself by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Shell.ObjectEditing;

namespace Dorvatix.CMS.AiAssistant.EditorDescriptors;

public static class AiAssistantEditorHelper
{
    public static void AddAiAssistantAction(this ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        // Without an EditorConfiguration dictionary nothing can be added, so no action is set.
        if (metadata.EditorConfiguration == null)
        {
            return;
        }

        var resolvedAttributes =
            ResolveAttributes(attributes, metadata.ContainerType, metadata.PropertyName);

        if (resolvedAttributes.OfType<IAiFaqsGeneratorAttribute>().Any())
        {
            // The entry is written under a fixed key, so repeated calls overwrite it rather than
            // adding duplicates.
            metadata.EditorConfiguration["aiAssistantAction"] = new
            {
                label = "Edit FAQs with AI",
                iconClass = "nova-ai-faq-icon",
                topic = "/dorvatix/cms-aiassistant/activate-faqs"
            };
        }
    }

    internal static IEnumerable<Attribute> ResolveAttributes(
        IEnumerable<Attribute> attributes,
        Type containerType,
        string propertyName)
    {
        // Any non-null collection is used, even an empty one, so reflection runs only when null is
        // passed.
        if (attributes != null)
        {
            return attributes;
        }

        var property = containerType is null || string.IsNullOrEmpty(propertyName)
            ? null
            : containerType.GetProperty(propertyName);

        // Inherited attributes are included; a missing container type, name or property gives no
        // attributes and therefore no action.
        return property is not null
            ? Attribute.GetCustomAttributes(property, true)
            : Array.Empty<Attribute>();
    }
}
