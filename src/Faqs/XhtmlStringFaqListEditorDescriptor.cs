/*
 * Collection editor for XhtmlStringFaq lists that hides the Id grid column, then runs the base
 * setup, which applies the add-on's client editor and AI action.
 */
using System.Collections.Generic;
using EPiServer.Shell.ObjectEditing;
using Dorvatix.CMS.AiAssistant.EditorDescriptors;

namespace Dorvatix.CMS.AiAssistant.Faqs;

public class XhtmlStringFaqListEditorDescriptor : AiAssistantCollectionEditorDescriptor<XhtmlStringFaq>
{
    public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        base.GridDefinition.ExcludedColumns.Add("Id");
        base.ModifyMetadata(metadata, attributes);
    }
}
