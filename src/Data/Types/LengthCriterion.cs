/*
 * Holds one inclusive length range with an integer length kind and a severity, and tests a
 * measured length against it. Either bound may be null to leave that side open.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

/// <summary>
/// A single numeric range plus the severity to report when the content length falls outside it.
/// Length semantics (characters, words, etc.) are determined by context.
/// </summary>
public class LengthCriterion
{
    /// <summary>
    /// Identifies which piece of content this criterion evaluates. Semantics are
    /// defined by <see cref="ContentIssueType"/> — for example:
    /// char for titles and metadata descriptions, wordcount for body copy.
    /// </summary>
    public int LengthType {
        get;
        set;
    }

    /// <summary>
    /// Lowest length considered ok, inclusive. Null means no lower bound.
    /// </summary>
    public int? Min {
        get;
        set;
    }

    /// <summary>
    /// Highest length considered ok, inclusive. Null means no upper bound.
    /// </summary>
    public int? Max {
        get;
        set;
    }

    /// <summary>
    /// Issue severity raised when the length falls outside <see cref="Min"/>/<see cref="Max"/>.
    /// </summary>
    public int Severity {
        get;
        set;
    }

    /// <summary>
    /// Fails only when the length lies strictly outside a bound that is set. With Min 50 and Max
    /// 60, the lengths 50 and 60 match but 49 and 61 do not, and with both bounds null every length
    /// matches.
    /// </summary>
    public bool Matches(int length)
    {
        if (Min.HasValue && length < Min.Value)
            return false;
        if (Max.HasValue && length > Max.Value)
            return false;
        return true;
    }
}
