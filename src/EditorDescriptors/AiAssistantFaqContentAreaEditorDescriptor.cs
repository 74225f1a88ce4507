/*
 * Editor descriptor for content areas marked with the DorvatixAiAssistantFaqContentArea UI hint.
 * PlaceLast places it after other ContentArea descriptors, so its settings apply on top of theirs.
 * The constructor passes CMS services to the base content area descriptor and sets the add-on's
 * client editor. ModifyMetadata lets the base configure the area, then adds the FAQ AI action.
 */
using System;
using System.Collections.Generic;
using EPiServer.Applications;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Web;

namespace Dorvatix.CMS.AiAssistant.EditorDescriptors;

[EditorDescriptorRegistration(
    TargetType = typeof(ContentArea),
    UIHint = "DorvatixAiAssistantFaqContentArea",
    EditorDescriptorBehavior = EditorDescriptorBehavior.PlaceLast)]
public sealed class AiAssistantFaqContentAreaEditorDescriptor : ContentAreaEditorDescriptor
{
    public AiAssistantFaqContentAreaEditorDescriptor(
        InlineBlockNamePropertiesOptions inlineBlockNamePropertiesOptions,
        ListLengthSettingsProvider listLengthSettingsProvider,
        IApplicationResolver applicationResolver,
        ServiceAccessor<SystemDefinition> systemDefinitionAccessor)
        : base(inlineBlockNamePropertiesOptions, listLengthSettingsProvider,
            applicationResolver, systemDefinitionAccessor)
    {
        ClientEditingClass = "dorvatix-cms-aiassistant/AiAssistantContentAreaEditor";
    }

    public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        // Base must run first, since the AI action is added to the EditorConfiguration it
        // prepares.
        base.ModifyMetadata(metadata, attributes);
        metadata.AddAiAssistantAction(attributes);
    }
}
