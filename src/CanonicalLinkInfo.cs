/*
 * Holds a canonical href and its grade; IsValid is computed on each read, so changing
 * ValidationError changes it too.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant;

public class CanonicalLinkInfo
{
    public CanonicalLinkInfo(CanonicalValidationError validationError, string href)
    {
        Href = href;
        ValidationError = validationError;
    }

    public bool IsValid => ValidationError == CanonicalValidationError.None;
    public string Href { get; set; }
    public CanonicalValidationError ValidationError { get; set; }
}
