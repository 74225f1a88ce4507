/*
 * Accepts a scan priority only if it is absent or one of the values IssueScanPriorities
 * recognizes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.Settings;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Settings;

[AttributeUsage(AttributeTargets.Property)]
internal sealed class IssueScanPriorityAttribute : ValidationAttribute
{
    public IssueScanPriorityAttribute()
        : base("The {0} must be one of the scan priorities: 1, 0.5, 0.25, 0.1 or 0.05.")
    {
    }

    public override bool IsValid(object? value)
    {
        if (value is null)
        {
            return true;
        }

        // Any non-double value, such as a boxed int or float, fails. The error message fills {0}
        // with the property's display name.
        return value is double d && IssueScanPriorities.IsPriority(d);
    }
}
