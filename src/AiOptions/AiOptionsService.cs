/*
 * Gathers every registered prompt, tone, format and length and turns them into one response for
 * the editor. Tones, formats and lengths are each sorted by their Order value and reduced to their
 * names. Prompts marked Hidden are dropped, and the rest become instructions that carry flags for
 * which option controls they show. The three option lists go into fixed groups, and the user's UI
 * language is added last.
 */
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Lengths;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.Tones;

namespace Dorvatix.CMS.AiAssistant.AiOptions;

public class AiOptionsService : IAiOptionsService
{
    private IEnumerable<IAiPrompt> _aiPrompts;
    private IEnumerable<IAiTone> _tones;
    private IEnumerable<IAiFormat> _formats;
    private IEnumerable<IAiLength> _lengths;
    private ILocalizationService _localizationService;

    /// <summary>
    /// Every registration of each interface arrives through constructor injection; an empty
    /// collection gives an empty group or instruction list, not an error.
    /// </summary>
    public AiOptionsService(
        IEnumerable<IAiPrompt> promptGenerators,
        IEnumerable<IAiTone> tones,
        IEnumerable<IAiFormat> formats,
        IEnumerable<IAiLength> lengths,
        ILocalizationService localizationService)
    {
        _aiPrompts = promptGenerators;
        _tones = tones;
        _formats = formats;
        _lengths = lengths;
        _localizationService = localizationService;
    }

    /// <summary>
    /// The tone, format, length and instruction queries are lazy LINQ, so sorting and filtering run
    /// only when the response is enumerated, for example during serialization, and they run again
    /// on each enumeration. Items with equal Order values keep their registration order, because
    /// OrderBy is stable.
    /// </summary>
    public Result<GetAiOptionsResponse> GetAiOptions()
    {
        // Tones
        IEnumerable<AiOption> tones = _tones
            .OrderBy(x => x.Order)
            .Select(x => new AiOption
            {
                Name = x.Name
            });

        // Formats
        IEnumerable<AiOption> formats = _formats
            .OrderBy(x => x.Order)
            .Select(x => new AiOption
            {
                Name = x.Name
            });

        // Lengths
        IEnumerable<AiOption> lengths = _lengths
            .OrderBy(x => x.Order)
            .Select(x => new AiOption
            {
                Name = x.Name
            });

        // Only Hidden prompts are left out, so both Show and ShowOnFocus instructions reach the
        // editor. Availability is sent as the enum name string, so ShowOnFocus becomes
        // "ShowOnFocus".
        var response = new GetAiOptionsResponse
        {
            Instructions = _aiPrompts
                .Where(x => x.InstructionAvailability != InstructionAvailability.Hidden)
                .Select(x => new AiInstruction()
                {
                    Type = x.InstructionType,
                    Name = x.Instruction,
                    DisplayName = x.InstructionDisplayName,
                    Availability = x.InstructionAvailability.ToString(),
                    OptionAvailability = new AiOptionAvailability()
                    {
                        TextArea = x.ShowTextArea,
                        Tone = x.ShowTone,
                        Format = x.ShowFormat,
                        Length = x.ShowLength,
                    },
                }),
            OptionGroups = new[]
            {
                new AiOptionGroup
                {
                    // Group names and display names are fixed literal strings, not localized text;
                    // only the Format group marks its options as having icons.
                    Name = "Tone",
                    DisplayName = "Tone",
                    HasGroupIcon = true,
                    HasOptionIcon = false,
                    Options = tones
                },
                new AiOptionGroup
                {
                    Name = "Format",
                    DisplayName = "Format",
                    HasGroupIcon = true,
                    HasOptionIcon = true,
                    Options = formats
                },
                new AiOptionGroup
                {
                    Name = "Length",
                    DisplayName = "Length",
                    HasGroupIcon = true,
                    HasOptionIcon = false,
                    Options = lengths
                },
            },
            ProfileLanguage = _localizationService.GetUiLanguage(),
        };

        // Every path here returns success; this method never builds a failure result.
        return Result.Success(response);
    }
}
