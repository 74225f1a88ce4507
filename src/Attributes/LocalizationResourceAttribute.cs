/*
 * Marks a localization resource with a priority, which defaults to 100.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Attributes;

public class LocalizationResourceAttribute : Attribute
{
    public LocalizationResourceAttribute(int priority = 100)
    {
        Priority = priority;
    }

    public int Priority { get; set; }
}
