/*
 * An attribute for classes and properties that holds an Exclude flag, which is true unless false
 * is passed.
 */
using System;

namespace Dorvatix.CMS.AiAssistant;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public class AiExcludeFromPromptAttribute : Attribute
{
    public AiExcludeFromPromptAttribute(bool exclude = true)
    {
        Exclude = exclude;
    }

    public AiExcludeFromPromptAttribute() : this(true)
    {
    }

    public bool Exclude { get; set; }
}
