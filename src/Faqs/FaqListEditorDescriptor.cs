/*
 * Configures the collection editor for Faq items so that the grid hides the Id column before the
 * base metadata setup runs.
 */
using Dorvatix.CMS.AiAssistant.EditorDescriptors;
using EPiServer.Shell.ObjectEditing;

namespace Dorvatix.CMS.AiAssistant.Faqs; 

public class FaqListEditorDescriptor : AiAssistantCollectionEditorDescriptor<Faq>
{
    public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<System.Attribute> attributes)
    {
        GridDefinition.ExcludedColumns.Add("Id");

        base.ModifyMetadata(metadata, attributes);
    }
}
