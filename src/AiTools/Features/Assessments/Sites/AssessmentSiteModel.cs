/*
 * One site row in the assessment site list: its definition, optional profile, language, last scan
 * time and a score per assessment type.
 */
using UnifiedLanguageModel = Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Languages.LanguageModel;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Sites;

public class AssessmentSiteModel
{
	/// <summary>
	/// Nullable, so a site without a profile can still be listed.
	/// </summary>
	public Guid? SiteProfileId { get; set; }

	public Guid SiteDefinitionId { get; set; }

	public string SiteName { get; set; } = string.Empty;

	public string SiteUrl { get; set; } = string.Empty;

	public UnifiedLanguageModel Language { get; set; } = new UnifiedLanguageModel();

	public DateTimeOffset? LastScanned { get; set; }

	public List<AssessmentTypeScoreModel> AssessmentScores { get; set; } = new List<AssessmentTypeScoreModel>();
}
