/*
 * Adds a URL-specific detail helper on top of the page checker base. Every detail stores the URL's
 * length as a string, and it stores the recommended maximum only when one is passed.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Urls;

internal abstract class UrlPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => UrlConstants.Subject;

    protected AssessmentDetail CreateAssessmentDetail(string localizationKey, string url, int? recommendedMaxLength = null)
    {
        var additionalData = new Dictionary<string, object>
        {
            { UrlConstants.AdditionalData.AssessmentDetails.Length, url.Length.ToString() }
        };

        // Null means the detail is not about length, as with the underscore detail, so no
        // maxLength entry is added.
        if (recommendedMaxLength != null)
        {
            additionalData.Add(UrlConstants.AdditionalData.MaxLength, recommendedMaxLength.Value.ToString());
        }

        return base.CreateAssessmentDetail(localizationKey, additionalData: additionalData);
    }
}
