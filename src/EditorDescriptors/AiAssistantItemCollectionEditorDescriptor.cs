/*
 * Item collection editor that keeps the CMS base behaviour and then adds the FAQ AI action when
 * the property has a FAQ generator attribute.
 */
using System;
using System.Collections.Generic;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Shell.ObjectEditing;

namespace Dorvatix.CMS.AiAssistant.EditorDescriptors;

public class AiAssistantItemCollectionEditorDescriptor : ItemCollectionEditorDescriptor
{
    public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        base.ModifyMetadata(metadata, attributes);
        metadata.AddAiAssistantAction(attributes);
    }
}
