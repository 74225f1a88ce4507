namespace Dorvatix.CMS.AiAssistant.Data.Types;

/// <summary>
/// Whether a keyword is suggested or related; Suggested is 0.
/// </summary>
public enum KeywordRole
{
    Suggested = 0,
    Related = 1,
}
