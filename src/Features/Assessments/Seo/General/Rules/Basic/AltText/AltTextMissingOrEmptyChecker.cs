/*
 * Finds images on the page whose alt text is missing or blank and reports them as one Error with
 * one detail per image. Images come from the context, and those without a src are skipped. Each
 * faulty image's src is resolved to the CMS content item behind it. Its detail can then name the
 * item, point at its alt-text property and link to its edit view in the page's language.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.AltText;

internal class AltTextMissingOrEmptyChecker : AltTextIssueCheckerBase
{
    private readonly IContentLoader _contentLoader;
    private readonly UrlResolver _urlResolver;
    private readonly UrlHelper _urlHelper;

    public AltTextMissingOrEmptyChecker(
        IContentLoader contentLoader,
        UrlResolver urlResolver,
        UrlHelper urlHelper)
    {
        _contentLoader = contentLoader;
        _urlResolver = urlResolver;
        _urlHelper = urlHelper;
    }

    public override string CheckType => string.Empty;
    public override int ExecutionOrder => 10;
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // No images, or no image with a src, yields the base class's null result instead of Pass.
        if(context.Images.Count == 0)
        {
            return NullAssessmentResult();
        }

        var imagesWithSrc = context.Images
            .Where(ImageHasSrc)
            .ToList();

        if(imagesWithSrc.Count == 0)
        {
            return NullAssessmentResult();
        }

        // Alt text counts as faulty when it is null, empty or whitespace. Example: alt values
        // null, empty, blank spaces and Logo give three faulty images.
        var faultyImages = imagesWithSrc.Where(IsMissingOrEmptyAltText).ToList();
        var faultyImageCount = faultyImages.Count;

        var messageData = new Dictionary<string, object?>
        {
            { GeneralSeoConstants.Count, faultyImageCount }
        };

        if(faultyImageCount > 0)
        {
            var assessmentDetails = new List<AssessmentDetail>();

            foreach(var image in faultyImages)
            {
                var urlBuilder = new UrlBuilder(image.Src);
                var targetContent = GetContent(urlBuilder);

                var additionalData = new Dictionary<string, object?>();
                string? fieldName = null;
                string? targetDataHref = null;

                // A detail is still added when the src resolves to no content; it then has no
                // name, field or edit link.
                if(targetContent != null)
                {
                    additionalData.Add(GlobalConstants.Name, targetContent.Name);
                    fieldName = GetTargetPropertyPath(targetContent, ContentIssueType.AltText);
                    targetDataHref = _urlHelper.GetEditorialUrl(targetContent.ContentLink, context.ContentLanguage);
                }

                // A null alt is keyed Missing; an empty or whitespace alt is keyed Empty.
                var assessmentDetail = CreateAssessmentDetail(
                    IsMissingAltText(image)
                        ? GeneralSeoConstants.Localization.Missing
                        : GeneralSeoConstants.Localization.Empty,
                    fieldName,
                    targetDataHref,
                    additionalData);

                assessmentDetails.Add(assessmentDetail);
            }

            return CreateAssessmentResultTask(
                AssessmentSeverity.Error,
                GeneralSeoConstants.Localization.MissingOrEmpty,
                totalMaxScore,
                normalizedPercentage,
                messageData,
                assessmentDetails);
        }

        return CreateAssessmentResultTask(
            AssessmentSeverity.Pass,
            GeneralSeoConstants.Localization.Valid,
            totalMaxScore,
            normalizedPercentage,
            messageData);
    }

    private static bool ImageHasSrc(AssessmentImage image)
    {
        return !string.IsNullOrWhiteSpace(image.Src);
    }

    private static bool IsMissingOrEmptyAltText(AssessmentImage image)
    {
        return string.IsNullOrWhiteSpace(image.Alt);
    }

    private static bool IsMissingAltText(AssessmentImage image)
    {
        return image.Alt == null;
    }

    /// <summary>
    /// Resolves a src to content in one of two ways. A src without a host is read as a content
    /// reference taken from its path, and an absolute one is routed through UrlResolver.
    /// </summary>
    private IContent? GetContent(UrlBuilder urlBuilder)
    {
        if(string.IsNullOrWhiteSpace(urlBuilder.Host))
        {
            // Only the text after the last comma in the path is parsed, and a path without commas
            // is parsed whole. A failure to parse or to load gives null.
            if(!ContentReference.TryParse(
                    urlBuilder.Path
                        .Split([','], StringSplitOptions.RemoveEmptyEntries)
                        .LastOrDefault(),
                    out var contentLink))
            {
                return null;
            }

            if(!_contentLoader.TryGet<IContent>(contentLink, out var content))
            {
                return null;
            }

            return content;
        }
        else
        {
            return _urlResolver.Route(urlBuilder);
        }
    }
}
