/*
 * Defines prompt sections and the constants that name and order them. A section carries a name,
 * its content, an Order number and a flag marking the main content. Each kind gets a fixed Order,
 * rising from additional context (0) through instructions, main content, FAQs to translate and the
 * single existing FAQ, up to existing FAQs (50). PromptSections is a list of them with a copying
 * constructor.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

public class PromptSections : List<PromptSection>
{
public PromptSections()
{
}

public PromptSections(IEnumerable<PromptSection> collection) : base(collection)
{
}
}

public class PromptSection
{
public const int AdditionalContextOrder = 0;
public const int InstructionsOrder = 10;
public const int MainContentOrder = 20;
public const int TranslateFaqsOrder = 30;
public const int ExistingFaqOrder = 40;
public const int ExistingFaqsOrder = 50;

public const string AdditionalContextSectionName = "Additional Context";
public const string InstructionsSectionName = "Instructions";
public const string MainContentSectionName = "Content";
public const string TranslateFaqsSectionName = "FAQs to Translate";
public const string ExistingFaqSectionName = "Existing FAQ";
public const string ExistingFaqsSectionName = "Existing FAQs";

public const int TitleOrder = 202;
public const string MetaDescriptionSectionName = "Meta Description";
public const string TitleSectionName = "Title";

public int Order { get; set; }
public bool IsMainContent { get; set; }
public string SectionName { get; set; } = string.Empty;
public string SectionContent { get; set; } = string.Empty;
}
