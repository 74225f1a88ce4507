/*
 * Pairs a link's URI with its LinkType; both are fixed at construction.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public class AssessmentLink
{
    public AssessmentLink(Uri uri, LinkType type)
    {
        Uri = uri;  
        Type = type; 
    }

    public Uri Uri { get; }
    public LinkType Type { get; }
}
