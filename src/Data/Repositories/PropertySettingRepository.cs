/*
 * Gives the property-setting entity its table name; every other member comes from the Repository
 * base.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class PropertySettingRepository(IDbExecutor dbExecutor)
    : Repository<PropertySetting>(dbExecutor), IPropertySettingRepository
{
    public override string TableName => "tblDorvatixAiToolsPropertySetting";


}
