/*
 * Turns a validator's verdict on a target property's text into a TextIssue. Subclasses fix the
 * issue type and supply the validator. ReportIssue reads the property value as a string, validates
 * it, and maps each verdict kind to an issue carrying the joined source property names, with the
 * out count set to one when an issue is returned and zero otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal abstract class TextPropertyIssueAnalyzer : ITextPropertyIssueAnalyzer
{
    private readonly ITextIssueValidator _textIssueValidator;

    public abstract ContentIssueType ContentIssueType { get; }

    protected TextPropertyIssueAnalyzer(ITextIssueValidator textIssueValidator)
    {
        _textIssueValidator = textIssueValidator;
    }

    public TextIssue ReportIssue(IEnumerable<PropertyDataPair.SourceProperty> sourceProperties, PropertyData targetPropertyData, out int itemCount)
    {
        // A null property or a non-string value such as an XhtmlString reaches the validator as
        // null.
        var result = _textIssueValidator.Validate(targetPropertyData?.Value as string);

        if (result.Type == TextIssueValidationType.Empty)
        {
            itemCount = 1;
            return new()
            {
                SourcePropertiesName = GetSourcePropertiesName(sourceProperties),
                Type = result.Type
            };
        }

        if (result.Type == TextIssueValidationType.InvalidLength)
        {
            itemCount = 1;
            return new()
            {
                SourcePropertiesName = GetSourcePropertiesName(sourceProperties),
                Type = result.Type,
                Severity = result.Severity,
                IsResolved = result.Severity.GetValueOrDefault() != ComplianceSeverity.High
            };
        }

        if (result.Type == TextIssueValidationType.Resolved)
        {
            itemCount = 1;
            return new()
            {
                SourcePropertiesName = GetSourcePropertiesName(sourceProperties),
                Type = result.Type, 
                IsResolved = true
            };
        }

        // Any other verdict kind produces no issue and no count.
        itemCount = 0;
        return null;
    }   

    private static string GetSourcePropertiesName(IEnumerable<PropertyDataPair.SourceProperty> sourceProperties)
    {
        // Names are joined with commas and no spaces, so sources named Title and Intro give
        // "Title,Intro".
        return string.Join(",", sourceProperties.Select(x => x.SourcePropertyName));
    }

    private static bool HasValue(object propertyValue)
    {
        if (propertyValue is XhtmlString xhtmlString)
        {
            return !xhtmlString.IsEmpty;
        }
        
        if (propertyValue is string stringValue)
        {
            return !string.IsNullOrWhiteSpace(stringValue);
        }
                                
        return false;
    }
}
