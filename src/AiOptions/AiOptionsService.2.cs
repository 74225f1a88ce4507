/*
 * Builds the AI options payload from the injected prompt, tone, format and length implementations.
 * Prompts that are not hidden become instructions, each carrying its show flags. Tones, formats
 * and lengths each fill one of three fixed option groups, sorted by Order. The finished response
 * is returned through Result.Success.
 */
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Lengths;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.Tones;

namespace Dorvatix.CMS.AiAssistant.AiOptions;

public interface IAiOptionsService
{
    Result<GetAiOptionsResponse> GetAiOptions();
}

public class AiOptionsService : IAiOptionsService
{
    private readonly IEnumerable<IAiPrompt> _promptGenerators;
    private readonly IEnumerable<IAiTone> _tones;
    private readonly IEnumerable<IAiFormat> _formats;
    private readonly IEnumerable<IAiLength> _lengths;

    public AiOptionsService(IEnumerable<IAiPrompt> promptGenerators, IEnumerable<IAiTone> tones, IEnumerable<IAiFormat> formats, IEnumerable<IAiLength> lengths)
    {
        _promptGenerators = promptGenerators;
        _tones = tones;
        _formats = formats;
        _lengths = lengths;
    }

    /// <summary>
    /// The three LINQ queries are deferred, so each sort runs only when the response is enumerated
    /// and runs again on every later enumeration.
    /// </summary>
    public Result<GetAiOptionsResponse> GetAiOptions()
    {
        // OrderBy sorts ascending and is stable: tones with Order 2, 1, 1 come out as the two
        // Order-1 tones in injected order, then the Order-2 tone.
        var tones = _tones
            .OrderBy(x => x.Order)
            .Select(x => new AiOption { Name = x.Name });

        var formats = _formats
            .OrderBy(x => x.Order)
            .Select(x => new AiOption { Name = x.Name });

        var lengths = _lengths
            .OrderBy(x => x.Order)
            .Select(x => new AiOption { Name = x.Name });

        var response = new GetAiOptionsResponse
        {
            Instructions = _promptGenerators.Where(x => x.InstructionAvailability != InstructionAvailability.Hidden)
                .Select(x => new AiInstruction
                {
                    Type = x.InstructionType,
                    Name = x.Instruction,
                    DisplayName = x.InstructionDisplayName,
                    Availability = x.InstructionAvailability.ToString(),
                    OptionAvailability = new AiOptionAvailability
                    {
                        TextArea = x.ShowTextArea,
                        Tone = x.ShowTone,
                        Format = x.ShowFormat,
                        Length = x.ShowLength,
                    }
                }),
            OptionGroups = new[]
            {
                new AiOptionGroup
                {
                    // Name and DisplayName use identical literals in every group, and only the
                    // Format group sets HasOptionIcon to true.
                    Name ="Tone",
                    DisplayName = "Tone",
                    HasGroupIcon = true,
                    HasOptionIcon = false,
                    Options = tones
                },
                new AiOptionGroup
                {
                    Name ="Format",
                    DisplayName = "Format",
                    HasGroupIcon = true,
                    HasOptionIcon = true,
                    Options = formats
                },
                new AiOptionGroup
                {
                    Name ="Length",
                    DisplayName = "Length",
                    HasGroupIcon = true,
                    HasOptionIcon = false,
                    Options = lengths
                }
            }
        };

        return Result.Success(response);
    }
}
