/*
 * Lists, creates, updates and deletes property settings. Create and update take input models,
 * while delete needs only the setting's Guid, and no call takes a token.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.PropertySettings;

public interface IPropertySettingService
{
    Task<ListPropertySettingsResponse> ListAsync();
    Task<CreatePropertySettingResponse> CreateAsync(CreatePropertySettingInput input);
    Task<UpdatePropertySettingResponse> UpdateAsync(UpdatePropertySettingInput input);
    Task<DeletePropertySettingResponse> DeleteAsync(Guid id);
}
