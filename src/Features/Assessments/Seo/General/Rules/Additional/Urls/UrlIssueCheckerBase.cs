/*
 * Gives URL checkers their common subject and a helper that builds an assessment detail holding
 * the address length and, optionally, the recommended maximum, both as strings.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.Urls
{
    internal abstract class UrlIssueCheckerBase : GeneralSeoIssueCheckerBase
    {
        /// <inheritdoc />
        public override string Subject => UrlConstants.Subject;

        /// <summary>
        /// Creates an assessment detail for URL issues.
        /// </summary>
        /// <param name="localizationKey">The localization key.</param>
        /// <param name="url">The URL.</param>
        /// <param name="recommendedMaxLength">The recommended maximum length.</param>
        /// <returns>The assessment detail</returns>
        protected AssessmentDetail CreateAssessmentDetail(string localizationKey, string url, int? recommendedMaxLength = null)
        {
            // Length is always recorded and stored as text, so a 17-character address gives length
            // "17".
            var additionalData = new Dictionary<string, object>
            {
                { UrlConstants.AdditionalData.AssessmentDetails.Length, url.Length.ToString() }
            };

            // The maxLength entry is added only when a limit is passed, so the underscore detail
            // carries the length alone.
            if (recommendedMaxLength is not null)
            {
                additionalData.Add(UrlConstants.AdditionalData.MaxLength, recommendedMaxLength.Value.ToString());
            }

            return CreateAssessmentDetail(localizationKey, additionalData: additionalData);
        }
    }
}
