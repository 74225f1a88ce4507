using Dorvatix.CMS.AiAssistant.Extensions;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.EditorDescriptors;

[EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "ai-textarea")]
public class AiTextAreaEditorDescriptor : StringEditorDescriptor
{
    public override void ModifyMetadata(ExtendedMetadata extendedMetadata, IEnumerable<Attribute> attributes)
    {
        // Materialized once because the attributes are scanned here and then passed on twice.
        var attributeArray = attributes.ToArray();
        // All is true for an empty sequence, so a property with no UIHint attribute also returns
        // here.
        if (attributeArray.OfType<UIHintAttribute>().All(x => x.UIHint != "ai-textarea"))
        {
            return;
        }

        // Saved so the field can be restored after base reads it, limiting the override to this
        // call.
        var clientEditingClass = ClientEditingClass;
        if (extendedMetadata.ModifyMetadata(attributeArray))
        {
            ClientEditingClass = "dorvatix-cms-aiassistant/NovaAITextarea";
        }

        // Base reads ClientEditingClass while filling the metadata, so the swap must come first.
        base.ModifyMetadata(extendedMetadata, attributeArray);
        ClientEditingClass = clientEditingClass;
    }
}
