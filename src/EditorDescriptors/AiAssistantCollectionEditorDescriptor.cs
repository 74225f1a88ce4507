/*
 * Base for collection property editors that runs the CMS collection setup first, then sets the
 * add-on's client editor and adds the FAQ AI action. Running after base makes these the last
 * values written.
 */
using System.Collections.Generic;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Shell.ObjectEditing;

namespace Dorvatix.CMS.AiAssistant.EditorDescriptors;

public abstract class AiAssistantCollectionEditorDescriptor<T> : CollectionEditorDescriptor<T>
    where T : new()
{
    public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        base.ModifyMetadata(metadata, attributes);
        metadata.ClientEditingClass = "dorvatix-cms-aiassistant/AiAssistantCollectionEditor";
        metadata.AddAiAssistantAction(attributes);
    }
}
