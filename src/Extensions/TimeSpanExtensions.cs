/*
 * Formats a TimeSpan as short English units, for example "1 day 2 hrs 5 secs".
 */
using System;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Extensions;
internal static class TimeSpanExtensions
{
    public static string ToReadableString(this TimeSpan ts)
    {
        var sb = new StringBuilder();

        if (ts.Days > 0)
        {
            sb.Append($"{ts.Days} day{(ts.Days > 1 ? "s " : " ")}");
        }

        if (ts.Hours > 0)
        {
            sb.Append($"{ts.Hours} hr{(ts.Hours > 1 ? "s " : " ")}");
        }

        if (ts.Minutes > 0)
        {
            sb.Append($"{ts.Minutes} min{(ts.Minutes > 1 ? "s " : " ")}");
        }

        if (ts.Seconds > 0)
        {
            sb.Append($"{ts.Seconds} sec{(ts.Seconds > 1 ? "s " : " ")}");
        }

        // Milliseconds appear only when no larger unit was written, so 1.5 s gives "1 sec" and
        // 0.25 s gives "250 ms".
        if (ts.Milliseconds > 0 && sb.Length == 0)
        {
            sb.Append($"{ts.Milliseconds} ms");
        }

        // Zero and negative spans print "0 sec", because every check needs a positive component;
        // the trailing space left by Append is trimmed.
        return sb.Length > 0 ? sb.ToString().Trim() : "0 sec";
    }
}
