/*
 * Finds page images that have a source but absent or blank alt text, and builds one detail per
 * image. Each detail names the image and, when the image can be traced to CMS content, gives the
 * editorial URL and property path to fix. CheckAsync filters the context's images. GetContent
 * resolves each source URL to content, either by parsing a content reference from the path or
 * through URL routing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.AltText;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Images.AltText;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.AltText
{
    [ServiceConfiguration(typeof(IGeneralPageSeoIssueChecker))]
    internal class AltTextMissingOrEmptyChecker : AltTextPageIssueCheckerBase
    {
        public static Guid IdValue = new("95143b49-7067-4f6a-9dc5-a7bf7266f02a");
        public const string IdRaw = "95143b49-7067-4f6a-9dc5-a7bf7266f02a";
        /// <summary>
        /// Separator used by GetContent: the last comma-separated segment of a host-less path is
        /// read as a content reference.
        /// </summary>
        private static readonly char[] _pathValueSplitCharacters = [','];
        private readonly IContentLoader _contentLoader;
        private readonly UrlResolver _urlResolver;
        private readonly OptimizelyUrlHelper _urlHelper;

        public AltTextMissingOrEmptyChecker(IContentLoader contentLoader, UrlResolver urlResolver, OptimizelyUrlHelper urlHelper)
        {
            _contentLoader = contentLoader;
            _urlResolver = urlResolver;
            _urlHelper = urlHelper;
        }
        
        public override Guid Id => IdValue;

        public override string CheckType => string.Empty;
        
        public override int ExecutionOrder => AltTextConstants.ExecutionOrder.MissingOrEmptyCheck;
        
        public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
        
        public override AssessmentPriority Priority => AssessmentPriority.Medium;
        
        public override Task<AssessmentResult?> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
        {
            // A page with no images, or whose images all lack a src, yields the null result
            // instead of a pass or an error.
            if (context.Images.Count <= 0)
            {
                return NullAssessmentResult();
            }

            var imagesWithSrc = context.Images
                .Where(ImageHasSrc)
                .ToList();

            if (imagesWithSrc.Count <= 0)
            {
                return NullAssessmentResult();
            }

            // Null, empty and whitespace-only alt text all count as problems. IsMissingAltText
            // later tells a null Alt ("missing") apart from the rest ("empty").
            var imagesWithMissingOrEmptyAltText = imagesWithSrc
                .Where(IsMissingOrEmptyAltText)
                .ToList();
            
            var missingOrEmptyAltTextCount = imagesWithMissingOrEmptyAltText.Count;
            Dictionary<string, object?> extraInfo = new()
            {
                ["count"] = missingOrEmptyAltTextCount
            };
            
            if (missingOrEmptyAltTextCount > 0)
            {
                var details = new List<AssessmentDetail>();
                foreach (var image in imagesWithMissingOrEmptyAltText)
                {
                    // Each image is looked up on its own. If the lookup fails, content stays null
                    // and the detail is still produced with only the file-derived name.
                    UrlBuilder urlBuilder = new(image.Src);
                    var content = GetContent(urlBuilder);
                    var imageName = GetImageName(image.Src);

                    Dictionary<string, object?> localizationExtraInfo = new()
                    {
                        ["name"] = imageName
                    };
                    
                    string? propertyPath = null;
                    string? editorialUrl = null;
                    if (content is not null)
                    {
                        // The content item's name replaces the file name unless it is blank.
                        // propertyPath and editorialUrl stay null when no content was found.
                        localizationExtraInfo["name"] = string.IsNullOrWhiteSpace(content.Name) 
                            ? imageName 
                            : content.Name;
                        propertyPath = GetTargetPropertyPath(content, ContentIssueType.AltText);
                        editorialUrl = _urlHelper.GetEditorialUrl(content.ContentLink, context.ContentLanguage);
                    }
                    
                    var assessmentDetail = CreateAssessmentDetail
                    (
                        IsMissingAltText(image) 
                            ? "missing" 
                            : "empty",
                        propertyPath,
                        editorialUrl,
                        localizationExtraInfo
                    );
                    
                    details.Add(assessmentDetail);
                }
                
                // One offending image is enough to make the whole check an Error, however many
                // other images are fine.
                return CreateAssessmentResultTask(
                    AssessmentSeverity.Error,
                    "missingOrEmpty",
                    totalMaxScore,
                    normalizedPercentage,
                    extraInfo,
                    details
                    );
            }
            
            return CreateAssessmentResultTask(
                AssessmentSeverity.Pass,
                "valid",
                totalMaxScore,
                normalizedPercentage,
                extraInfo
                );
        }

        private static bool ImageHasSrc(AssessmentImage image)
            => !string.IsNullOrWhiteSpace(image.Src);
        
        private static bool IsMissingOrEmptyAltText(AssessmentImage image)
            => string.IsNullOrWhiteSpace(image.Alt);

        private static bool IsMissingAltText(AssessmentImage image)
            => image.Alt is null;

        /// <summary>
        /// Falls back to "Image" when the source is blank or PathHelpers.GetFileName gives a blank
        /// name, so the localized message always has a name.
        /// </summary>
        private static string GetImageName(string? src)
        {
            var name = string.IsNullOrWhiteSpace(src) ? null : PathHelpers.GetFileName(src);
            return string.IsNullOrWhiteSpace(name) ? "Image" : name; 
        }

        /// <summary>
        /// Resolves an image URL to CMS content. Which of two ways it uses depends on whether the
        /// URL carries a host.
        /// </summary>
        private IContent? GetContent(UrlBuilder urlBuilder)
        {
            // Host-less URL: take the last non-empty comma-separated part of the path, and return
            // null if it does not parse as a ContentReference or the loader cannot get it. A path
            // with no comma is tried whole, so "/images/photo.jpg" fails to parse.
            if (string.IsNullOrWhiteSpace(urlBuilder.Host))
            {
                var lastPathValue = urlBuilder.Path.Split(_pathValueSplitCharacters, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                if (!ContentReference.TryParse(lastPathValue, out var contentReference) || !_contentLoader.TryGet<IContent>(contentReference, out var content))
                {
                    return null;
                }
                
                return content;
            }

            // A URL with a host goes through UrlResolver routing. The caller copes with a null
            // result.
            return _urlResolver.Route(urlBuilder);
        }
    }
}
