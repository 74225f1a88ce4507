/*
 * Holds a current value, a previous value and their difference; Create computes the difference
 * only when both inputs exist.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public class DecimalNumberModel
{
    public decimal? Total { get; set; }

    public decimal? Previous { get; set; }

    public decimal? Difference { get; set; }

    public static DecimalNumberModel Create(decimal? total, decimal? previous, bool reverse = false)
    {
        decimal? difference = null;
        if (total.HasValue && previous.HasValue)
        {
            // reverse flips the sign: total 3 and previous 5 give -2 normally and 2 when reversed.
            difference = reverse ? previous.Value - total.Value : total.Value - previous.Value;
        }

        return new DecimalNumberModel { Total = total, Previous = previous, Difference = difference };
    }
}
