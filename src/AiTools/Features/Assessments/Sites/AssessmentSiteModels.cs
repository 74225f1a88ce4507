/*
 * Query filter for the site list, the list response type, and a per-type score entry whose score
 * may be absent.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Sites;

public class ListAssessmentSitesRequest
{
	public Guid? SiteDefinitionId { get; set; }

	public string Language { get; set; }
}

public class ListAssessmentSiteResponse : ListResponse<AssessmentSiteModel>
{
}

public class AssessmentTypeScoreModel
{
	public AssessmentType AssessmentType { get; set; }

	/// <summary>
	/// A nullable integer here, while the analyzer models carry scores as doubles.
	/// </summary>
	public int? Score { get; set; }
}
