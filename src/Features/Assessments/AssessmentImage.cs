/*
 * Read-only record of an image's source, alt text, width and height, all kept as nullable strings
 * exactly as passed in.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public class AssessmentImage
{
    public AssessmentImage(string? src, string? alt, string? width, string? height)
    {
        Src = src;
        Alt = alt;
        Width = width;
        Height = height;
    }

    public string? Src { get; }
    public string? Alt { get; }
    public string? Width { get; }
    public string? Height { get; }
}
