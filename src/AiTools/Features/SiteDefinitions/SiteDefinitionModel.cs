/*
 * Carries a site's id and name, the query inputs for the two listing endpoints, and the list
 * response wrapping the site models.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;

public class SiteDefinitionModel
{
	public Guid SiteDefinitionId { get; set; }
	public string SiteName { get; set; } = string.Empty;
}

public class GetSiteDefinitionInput
{
	public Data.Types.SiteProfileCategory Category { get; set; }
}

public class ListAllSiteDefinitionsInput
{
	public bool IncludeExternal { get; set; }
}

public class ListSiteDefinitionsResponse : ResultDataResponse<IEnumerable<SiteDefinitionModel>>;
