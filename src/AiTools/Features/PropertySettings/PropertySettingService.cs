/*
 * Implements the property setting operations behind the controller. Every create and update first
 * runs ValidateInputAsync against the CMS content type repository, writes through the property
 * setting repository, then reads the row back by id and maps it with ToModel. Both ToModel and the
 * validation load the content type by its GUID, so a setting is only accepted or returned while
 * that content type still exists. Failures are raised as EntityNotFoundException or
 * ValidationException with localized messages, not returned as unsuccessful responses.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Exceptions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using System.ComponentModel.DataAnnotations;
using System.Text;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.PropertySettings;

public interface IPropertySettingService
{
    Task<ListPropertySettingsResponse> ListAsync();
    Task<CreatePropertySettingResponse> CreateAsync(CreatePropertySettingInput input);
    Task<UpdatePropertySettingResponse> UpdateAsync(UpdatePropertySettingInput input);
    Task<DeletePropertySettingResponse> DeleteAsync(Guid id);
}

internal class PropertySettingService : IPropertySettingService
{
    readonly IContentTypeRepository _contentTypeRepository;
    readonly IPropertySettingRepository _propertySettingRepository;
    readonly ILocalizationService _localizationService;

    public PropertySettingService(IContentTypeRepository contentTypeRepository,
        IPropertySettingRepository propertySettingRepository,
        ILocalizationService localizationService)
    {
        _contentTypeRepository = contentTypeRepository;
        _propertySettingRepository = propertySettingRepository;
        _localizationService = localizationService;
    }

    public async Task<ListPropertySettingsResponse> ListAsync()
    {
        // Each setting goes through ToModel, which loads its content type. A single setting whose
        // content type can no longer be loaded makes the whole list call throw.
        List<PropertySetting> entity = await _propertySettingRepository.GetAllAsync();
        return new ListPropertySettingsResponse
        {
            Data = entity.Select(ToModel).ToList()
        };
    }

    public async Task<CreatePropertySettingResponse> CreateAsync(CreatePropertySettingInput input)
    {
        await ValidateInputAsync(input);

        PropertySetting entity = ToEntity(input);

        // The row is reloaded after insert so the response shows what was stored, including the id
        // the repository returned.
        Guid id = await _propertySettingRepository.InsertAsync(entity, true);
        entity = await _propertySettingRepository.GetByIdAsync(id);
        if (entity?.Id == null)
        {
            throw new EntityNotFoundException(_localizationService.Translate(() => LocalizationResources.PropertySetting.CannotCreatePropertySetting) ?? string.Empty);
        }

        return new CreatePropertySettingResponse { Data = ToModel(entity) };
    }

    public async Task<UpdatePropertySettingResponse> UpdateAsync(UpdatePropertySettingInput input)
    {
        await ValidateInputAsync(input);

        // ToEntity is used only to shape the input. The update itself writes just the three values
        // named in the dictionary, to the row with input.Id.
        PropertySetting entity = ToEntity(input);

        Dictionary<string, object?> propertyToUpdate = new()
        {
            { nameof(PropertySetting.ContentTypeGuid), entity.ContentTypeGuid },
            { nameof(PropertySetting.SourcePropertyName), entity.SourcePropertyName },
            { nameof(PropertySetting.TargetPropertyName), entity.TargetPropertyName },
        };
        await _propertySettingRepository.UpdateByIdAsync(input.Id, propertyToUpdate);

        entity = await _propertySettingRepository.GetByIdAsync(input.Id);
        if (entity?.Id == null)
        {
            throw new EntityNotFoundException(_localizationService.Translate(() => LocalizationResources.PropertySetting.CannotCreatePropertySetting) ?? string.Empty);
        }

        return new UpdatePropertySettingResponse { Data = ToModel(entity) };
    }

    public async Task<DeletePropertySettingResponse> DeleteAsync(Guid id)
    {
        // Existence is checked first so that an unknown id gives a localized not-found error
        // before DeleteByIdAsync is ever called.
        PropertySetting? entity = await _propertySettingRepository.GetByIdAsync(id);
        if (entity == null)
        {
            throw new EntityNotFoundException(_localizationService.Translate(() => LocalizationResources.PropertySetting.PropertySettingNotFound) ?? string.Empty);
        }

        await _propertySettingRepository.DeleteByIdAsync(id);

        return new DeletePropertySettingResponse { Data = id };
    }

    PropertySettingModel ToModel(PropertySetting entity)
    {
        ContentType contentType = _contentTypeRepository.Load(entity.ContentTypeGuid);

        if (contentType == null)
        {
            throw new EntityNotFoundException(string.Format(_localizationService.Translate(() => LocalizationResources.ContentTypeProperty.ContentTypeNotFound) ?? string.Empty, entity.ContentTypeGuid));
        }

        return new PropertySettingModel
        {
            Id = entity.Id,
            ContentTypeId = contentType.ID,
            ContentTypeGuid = entity.ContentTypeGuid,
            ContentTypeName = $"{contentType.FullName} ({contentType.ID})",
            SourcePropertyName = entity.SourcePropertyName,
            TargetPropertyName = entity.TargetPropertyName,
        };
    }

    PropertySetting ToEntity(PropertySettingInputBase inputBase)
    {
        var propertySetting = new PropertySetting
        {
            SourcePropertyName = inputBase.SourcePropertyName,
            TargetPropertyName = inputBase.TargetPropertyName,
            ContentTypeGuid = inputBase.ContentTypeGuid!.Value,
        };

        // Only update inputs carry an id. On create, the entity id keeps its default, and the id
        // returned by InsertAsync is used instead.
        if (inputBase is UpdatePropertySettingInput i)
        {
            propertySetting.Id = i.Id;
        }

        return propertySetting;
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failure throws. The content type must load, and
    /// the source property must be defined on it. The target must be defined unless the source is
    /// an XhtmlString. An update must refer to an existing row. Finally, no other setting may use
    /// the same target on that content type.
    /// </summary>
    async Task ValidateInputAsync(PropertySettingInputBase inputBase)
    {
        ContentType contentType = _contentTypeRepository.Load(inputBase.ContentTypeGuid!.Value);
        if (contentType == null)
        {
            throw new EntityNotFoundException(string.Format(_localizationService.Translate(() => LocalizationResources.ContentTypeProperty.ContentTypeNotFound) ?? string.Empty, inputBase.ContentTypeGuid));
        }

        PropertyDefinition? sourceProperty = contentType.PropertyDefinitions.FirstOrDefault(x => x.Name == inputBase.SourcePropertyName);
        if (sourceProperty == null)
        {
            throw new EntityNotFoundException(string.Format(
                _localizationService.Translate(() => LocalizationResources.PropertySetting.PropertyNotFoundOnThisContentType) ?? string.Empty,
                inputBase.SourcePropertyName, contentType.Name));
        }

        // When the source property's type is named XhtmlString, the target is not looked up at
        // all, so any target name, including null, passes this check.
        if (sourceProperty.Type.Name != "XhtmlString" && contentType.PropertyDefinitions.FirstOrDefault(x => x.Name == inputBase.TargetPropertyName) == null)
        {
            throw new EntityNotFoundException(string.Format(
                _localizationService.Translate(() => LocalizationResources.PropertySetting.PropertyNotFoundOnThisContentType) ?? string.Empty,
                inputBase.TargetPropertyName, contentType.Name));
        }

        if (inputBase is UpdatePropertySettingInput updatePropertySettingInput && !await _propertySettingRepository.AnyByIdAsync(updatePropertySettingInput.Id))
        {
            throw new EntityNotFoundException(_localizationService.Translate(() => LocalizationResources.PropertySetting.CannotUpdateNotFoundAltTextProperty) ?? string.Empty);
        }

        await CheckPropertySettingExistenceAsync(inputBase, contentType);
    }

    async Task CheckPropertySettingExistenceAsync(PropertySettingInputBase inputBase, ContentType contentType)
    {
        StringBuilder sqlWhere = new(" ContentTypeGuid = @ContentTypeGuid");
        sqlWhere.Append(" AND TargetPropertyName = @TargetPropertyName ");
        var parameters = new Dictionary<string, object?>() {
            { nameof(inputBase.ContentTypeGuid), inputBase.ContentTypeGuid },
            { nameof(inputBase.TargetPropertyName), inputBase.TargetPropertyName }};
        // On update the row being edited is excluded, so saving a setting without changing its
        // target does not collide with itself.
        if (inputBase is UpdatePropertySettingInput updatePropertySettingInput)
        {
            sqlWhere.Append(" AND Id <> @Id ");
            parameters.Add(nameof(updatePropertySettingInput.Id), updatePropertySettingInput.Id);
        }

        if (await _propertySettingRepository.AnyAsync(sqlWhere.ToString(), parameters))
        {
            throw new ValidationException(string.Format(_localizationService.Translate(() => LocalizationResources.PropertySetting.PropertySettingInUse) ?? string.Empty,
                inputBase.TargetPropertyName));
        }
    }
}
