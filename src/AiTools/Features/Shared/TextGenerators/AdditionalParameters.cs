/*
 * A string-keyed bag of extra values; the constructor that takes a dictionary copies its entries.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

public class AdditionalParameters : Dictionary<string, object>
{
    public AdditionalParameters(Dictionary<string, object> dict) : base(dict) { }

    public AdditionalParameters()
    {
    }
}
