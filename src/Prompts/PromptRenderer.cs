/*
 * Turns a context's prompt sections into bracket-headed text blocks in ascending Order: all
 * sections, only the instruction ones, or only the rest. Render prefixes its output with "#",
 * while the instruction and content renderers return unprefixed text.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class PromptRenderer : IPromptRenderer {
    /// <summary>
    /// For display, only the Instructions and Additional Context sections are shown; otherwise
    /// every section is rendered, for example "#[Instructions]" followed by the instruction text
    /// and a blank line.
    /// </summary>
    public string Render(PromptContext promptContext, bool renderForDisplay = false) {
        if(renderForDisplay) {
            var displayText = BuildTextFromPromptSections(promptContext.PromptSections
                .Where(x => IsInstruction(x.SectionName))
                .OrderBy(x => x.Order)
                );

            return $"{'#'}{displayText}";
        }
            
        var text = BuildTextFromPromptSections(promptContext.PromptSections.OrderBy(x => x.Order));

        return $"{'#'}{text}";
    }

    public string RenderInstructions(PromptContext promptContext) {
        var instructionSections = promptContext.PromptSections.Where(x => IsInstruction(x.SectionName)).OrderBy(x => x.Order);

        return BuildTextFromPromptSections(instructionSections);
    }

    public string RenderContents(PromptContext promptContext) {
        var contentSections = promptContext.PromptSections.Where(x => IsInstruction(x.SectionName) == false).OrderBy(x => x.Order);

        return BuildTextFromPromptSections(contentSections);
    }

    private static string BuildTextFromPromptSections(IEnumerable<PromptSection> promptSections) {
        var sb = new StringBuilder();
        foreach (var promptSection in promptSections) {
            // Sections with null or whitespace content are skipped along with their header, so an
            // empty Instructions section produces no text at all.
            if (!String.IsNullOrWhiteSpace(promptSection.SectionContent) && !String.IsNullOrWhiteSpace(promptSection.SectionContent)) {
                sb.AppendLine($"[{promptSection.SectionName}]");
                sb.AppendLine($"{promptSection.SectionContent}");
                sb.AppendLine();
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Matching ignores case, so "instructions" also counts as an instruction section.
    /// </summary>
    private static bool IsInstruction(string sectionName) => 
        "Additional Context".Equals(sectionName, StringComparison.OrdinalIgnoreCase)
        || "Instructions".Equals(sectionName, StringComparison.OrdinalIgnoreCase);
}
