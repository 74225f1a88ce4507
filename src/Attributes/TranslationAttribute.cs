/*
 * Attaches a translated value for one language to a property; repeat the attribute for more
 * languages.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Attributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public class TranslationAttribute : Attribute
{
    public TranslationAttribute(string language, string value)
    {
        Language = language;
        Value = value;
    }

    public string Language { get; }

    public string Value { get; }
}
