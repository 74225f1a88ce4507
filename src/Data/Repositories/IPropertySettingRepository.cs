/*
 * The property-setting store: the generic repository over tblDorvatixAiToolsPropertySetting, which
 * PropertySettingService uses for listing, insert, update, delete and its duplicate checks.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal interface IPropertySettingRepository : IRepository<PropertySetting>
{
}
