/*
 * Canonical link validation outcomes; None is the default value 0 and means no problem was found.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum CanonicalValidationError
{
    None,
    Missing,
    EmptyHref,
    InsecureProtocol,
    Malformed,
    RelativePathWarning, // Downgrade for now since it's most often (not always) an authoring issue that's easy to fix
    CanonicalHtmlLoadError
}
