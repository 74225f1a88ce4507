// Part of the CMS stand-in (EPiServer.*): editor descriptor of content areas.
#nullable disable
using EPiServer.Applications;
using EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Web;

namespace EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;

public class ContentAreaEditorDescriptor : EditorDescriptor
{
    private readonly InlineBlockNamePropertiesOptions _inlineBlockNamePropertiesOptions;
    private readonly ListLengthSettingsProvider _listLengthSettingsProvider;
    private readonly IApplicationResolver _applicationResolver;
    private readonly ServiceAccessor<SystemDefinition> _systemDefinitionAccessor;

    public ContentAreaEditorDescriptor(
        InlineBlockNamePropertiesOptions inlineBlockNamePropertiesOptions,
        ListLengthSettingsProvider listLengthSettingsProvider,
        IApplicationResolver applicationResolver,
        ServiceAccessor<SystemDefinition> systemDefinitionAccessor)
    {
        _inlineBlockNamePropertiesOptions = inlineBlockNamePropertiesOptions;
        _listLengthSettingsProvider = listLengthSettingsProvider;
        _applicationResolver = applicationResolver;
        _systemDefinitionAccessor = systemDefinitionAccessor;
        ClientEditingClass = "epi-cms/contentediting/editors/ContentAreaEditor";
    }

    public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        base.ModifyMetadata(metadata, attributes);

        // The block folders an editor may pick from: the current site's assets and the global ones.
        var roots = new List<ContentReference>();
        if (_applicationResolver.GetByContext() is IResourceableApplication site && !ContentReference.IsNullOrEmpty(site.AssetsRoot))
        {
            roots.Add(site.AssetsRoot);
        }

        var globalAssetsRoot = _systemDefinitionAccessor()?.GlobalAssetsRoot;
        if (!ContentReference.IsNullOrEmpty(globalAssetsRoot))
        {
            roots.Add(globalAssetsRoot);
        }

        metadata.EditorConfiguration["roots"] = roots.Select(r => r.ToString()).ToArray();
        metadata.EditorConfiguration["inlineBlockNameProperties"] = _inlineBlockNamePropertiesOptions.PropertyNames.ToArray();
        var maxLength = _listLengthSettingsProvider.GetMaxLength(metadata.ContainerType, metadata.PropertyName);
        if (maxLength.HasValue)
        {
            metadata.EditorConfiguration["maxLength"] = maxLength.Value;
        }
    }
}
