/*
 * Plain holder of nullable current, previous and difference integers; nothing is computed here.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public class IntegerNumberModel
{
    public int? Total { get; set; }

    public int? Previous { get; set; }

    public int? Difference { get; set; }
}
