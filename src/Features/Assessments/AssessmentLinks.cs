/*
 * Holds a page's internal and external links as two collections, stored exactly as passed in,
 * without copying.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public class AssessmentLinks
{
    public AssessmentLinks(ICollection<AssessmentLink> internalLinks, ICollection<AssessmentLink> externalLinks)
    {
        InternalLinks = internalLinks;
        ExternalLinks = externalLinks;
    }

    public ICollection<AssessmentLink> InternalLinks { get; }

    public ICollection<AssessmentLink> ExternalLinks { get; }
}
