/*
 * Null passes and a non-empty Guid passes; Guid.Empty and any other value fail with "{0} must not
 * be empty."
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class NotEmptyAttribute : ValidationAttribute
{
    public NotEmptyAttribute() : base("{0} must not be empty.") { }

    public override bool IsValid(object? value)
    {
        return value is null || (value is Guid guidValue && guidValue != Guid.Empty);
    }
}
